/*
 * Client platforms numbered 0 to 3; WebGL is the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ClientType
    {
        WebGL = 0,
        Android = 1,
        Test = 2,
        PR = 3,
    }
}
