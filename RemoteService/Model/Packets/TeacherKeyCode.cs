using System.Linq;

namespace RemoteService.Model.Packets
{
    /// <summary>
    /// Key codes passed from T01/T02 remote to Main module
    /// when key of teacher's remote pressed.
    /// </summary>
    public enum TeacherKeyCode
    {
        /// <summary>
        /// Values are the raw key codes sent by the remote, so they must not be renumbered; gaps
        /// such as 0x04, 0x09 and 0x11 are simply codes with no member here.
        /// </summary>
        Undefined = 0x00,

        // Keys
        QuestionStatsPercent = 0x01,        // Button 1
        QuestionStatsCorrectIncorrect = 0x02,   // Button 2
        QuestionStatsBars = 0x03,   // Button 3
        HelpWindow = 0x05,   // Button formula
        MinimizeMaximizeApp = 0x06,     // Minimize - maximize
        StudentsResultsTable = 0x07,    // Results - table 
        StudentsResultsChart = 0x08,    // Results -Chart
        MinimizeApp = 0x0A,     // Minimize
        StudentsResultsByRemote = 0x0B,     // Results HEX
        StudentsResultsByName = 0x0C,     // Results - By name
        StudentsResultsByScore = 0x0D,     // Results - By score
        MediaLouder = 0x0E, 
        MediaPlayPause = 0x0F,  // Play-pause for test, play-pause in media
        TestPasueRun = 0x10,    // Pause/run test
        MediaQuieter = 0x13, 
        MediaBiggerSmaller = 0x14,

        /// <summary>
        /// Arrow codes are not contiguous, so direction cannot be computed from an offset and must
        /// be matched one by one.
        /// </summary>
        MoveUp = 0x17,      // Up arrow
        MoveLeft = 0x1B,    // Left arrow
        Enter = 0x1C,       // "Ok"
        MoveRight = 0x1D,   // Right arrow
        MoveDown = 0x21,    // Down arrow

        ShowMenu = 0x24,

        /// <summary>
        /// TabLeft and TabRight are commented as arrows too, but their codes differ from MoveLeft
        /// and MoveRight, so both pairs must be handled separately.
        /// </summary>
        TabLeft = 0x25,     // Left arrow

        TabRight = 0x26,    // Right arrow

        AltTab = 0x27,      // Middle button

        Escape = 0x28       // Scroll lock
    }
}
