using System;
using RemoteService.Model.Packets;

namespace RemoteService.Model.T02.Protocol
{
    public class TeacherMappingT02
    {
        /// <summary>
        /// Holds F1 or F2 after one of those keys is pressed, so the next key is looked up in that
        /// key's table; every non-F key resets it to Undefined.
        /// </summary>
        private TecherKeyT02 lastTeacherKey;

        /// <summary>
        /// Initializes a new instance of the TeacherMapping class.
        /// </summary>
        public TeacherMappingT02()
        {
            lastTeacherKey = TecherKeyT02.Undefined;
        }

        private static TeacherKeyCode[] teacherMappingNormal = { /*00*/ TeacherKeyCode.MoveUp, /*01*/ TeacherKeyCode.Enter, /*02*/ TeacherKeyCode.Escape, /*03*/ TeacherKeyCode.QuestionStatsPercent, /*04*/ TeacherKeyCode.MinimizeMaximizeApp, /*05*/ TeacherKeyCode.MoveLeft, /*06*/ TeacherKeyCode.MoveRight, /*07*/ TeacherKeyCode.MoveDown, /*08*/ TeacherKeyCode.StudentsResultsByScore, /*09*/ TeacherKeyCode.TestPasueRun};
        private static TeacherKeyCode[] teacherMappingF1 = { /*00*/ TeacherKeyCode.MediaLouder, /*01*/ TeacherKeyCode.Enter, /*02*/ TeacherKeyCode.Escape, /*03*/ TeacherKeyCode.QuestionStatsCorrectIncorrect, /*04*/ TeacherKeyCode.StudentsResultsTable, /*05*/ TeacherKeyCode.MediaBiggerSmaller, /*06*/ TeacherKeyCode.MediaPlayPause, /*07*/ TeacherKeyCode.MediaQuieter, /*08*/ TeacherKeyCode.StudentsResultsByRemote, /*09*/ TeacherKeyCode.TestPasueRun};
        private static TeacherKeyCode[] teacherMappingF2 = { /*00*/ TeacherKeyCode.MoveUp, /*01*/ TeacherKeyCode.Enter, /*02*/ TeacherKeyCode.Escape, /*03*/ TeacherKeyCode.QuestionStatsBars, /*04*/ TeacherKeyCode.StudentsResultsChart, /*05*/ TeacherKeyCode.TabLeft, /*06*/ TeacherKeyCode.MediaPlayPause, /*07*/ TeacherKeyCode.MoveDown, /*08*/ TeacherKeyCode.StudentsResultsByName, /*09*/ TeacherKeyCode.TestPasueRun};

        /// <summary>
        /// Returns a TeacherKey according to the given teacher control.
        /// </summary>
        /// <param name="keyId">Identifier of the pressed teacher key.</param>
        /// <returns>Return a proper TeacherKeyCode based on the pressed key and the last pressed F key.</returns>
        public TeacherKeyCode HandleTeacherKey(int keyId)
        {
            // check if keyId is out of range
            if (!Enum.IsDefined(typeof(TecherKeyT02), keyId))
                return TeacherKeyCode.Undefined;

            // if pressed key is F1 or F2 save it to mapping engine
            if (keyId == (int)TecherKeyT02.F1)
            {
                // F1 and F2 act only as modifiers and produce no command themselves. Pressing F1
                // then F2 leaves F2 in effect.
                lastTeacherKey = TecherKeyT02.F1;
                return TeacherKeyCode.Undefined;
            }
            if (keyId == (int)TecherKeyT02.F2)
            {
                lastTeacherKey = TecherKeyT02.F2;
                return TeacherKeyCode.Undefined;
            }

            // choose mapping depending on last pressed F key
            TeacherKeyCode[] mapping;
            // The F key applies to a single keystroke. For example, F1 followed by key 6 gives
            // MediaPlayPause, and a second press of 6 gives MoveRight.
            if (lastTeacherKey == TecherKeyT02.F1)
                mapping = teacherMappingF1;
            else if (lastTeacherKey == TecherKeyT02.F2)
                mapping = teacherMappingF2;
            else
                mapping = teacherMappingNormal;

            // forget last F key pressed
            lastTeacherKey = TecherKeyT02.Undefined;

            // Enum.IsDefined accepts any defined id, including ones past the end of the table, so
            // this bound check is what keeps the indexing in range.
            if(keyId < mapping.Length)
            {
                return mapping[keyId];
            }
            else
            {
                return TeacherKeyCode.Undefined;
            }
        }

        
    }
}
