/*
 * A US_State row; FillStates overwrites nCode with a Safelog MasterId.
 */
namespace SimPlatesUltra.Core
{
    public class State
    {
        public int nCode;
        public string strCode;
        public string strName;
    }
}
