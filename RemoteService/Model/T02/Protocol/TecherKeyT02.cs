/*
 * Numbers the T02 teacher remote keys from zero in sequence, with Undefined last at 12.
 */
namespace RemoteService.Model.T02.Protocol
{
    enum TecherKeyT02
    {
        Up = 0,
        Ok = 1,
        Power = 2,
        Statistics = 3,
        Minimize = 4,
        Left = 5,
        Right = 6,
        Down = 7,
        Results = 8,
        Pause = 9,
        F1 = 10,
        F2 = 11,
        Undefined = 12
    }
}
