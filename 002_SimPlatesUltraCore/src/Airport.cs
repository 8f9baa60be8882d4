/*
 * Holds one airport row as read from the database, with a byte list and the airport's plates kept
 * alongside the queried columns.
 */
using System.Collections.Generic;

namespace SimPlatesUltra.Core
{
	public class Airport
	{
		public int AIRPORTID;
		public string FAAAirportID;
		public string ICAOAirportID;
		public string IATAAIRPORTID;
		public int CountryID;
		public string City;
		public string State;
		public string strAirport;
		public float Latitude;
		public float Longitude;
		public float Altitude;
		public string URL;



		public List<byte> bin=new List<byte>();
		public List<Plate> vecPlates=new List<Plate>();
		public Airport(){}
	};

}
