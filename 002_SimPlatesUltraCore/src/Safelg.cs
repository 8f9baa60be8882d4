namespace SimPlatesUltra.Core
{
    /// <summary>
    /// This class is not used in the code shown.
    /// </summary>
    public class Safelg
    {
        public int serial;        
        public string strShort;
        public string strName1;
        public string strName2;
        public int n1;
        public int n2;
        public int nId;
    }
}
