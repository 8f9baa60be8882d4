namespace SimPlatesUltra.Core
{
    /// <summary>
    /// Nothing in the program reads this row shape.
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
