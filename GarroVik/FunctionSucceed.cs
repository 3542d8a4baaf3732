/*
 * Three outcomes: None = 0 is the default, then Succeed = 1 and Failure = 2.
 */
namespace GarroVik
{
    public enum FunctionSucceed
    {
        None=0,
        Succeed=1,
        Failure=2
    }
}
