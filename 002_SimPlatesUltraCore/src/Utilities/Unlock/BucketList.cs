/*
 * Holds a two-level map of section name to key to value, filled from a length-prefixed text format
 * in which every field is written as its character count, a semicolon and the text. Import reads
 * one wrapper field at a time. AddSection splits each wrapper into a section name, a key and a
 * trailing value and hands them to TryAdd, which stores them, with a later value winning on a
 * repeated key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace SimPlatesUltra.Core.Utilities.Unlock
{
    public class BucketList
    {
        private const string TestData = "22;14;4;USER6;UserID1000124;17;4;USER9;FirstNameAlex22;16;4;USER8;LastNameDoe";
        const string Delimiter        = ";";

        private Dictionary<string, Dictionary<string, string>> Bucket = new Dictionary<string, Dictionary<string, string>>();


        public BucketList()
        {
        }

        public BucketList( string rawData )
        {
            if (string.IsNullOrWhiteSpace( rawData ))
                return;

            Import( rawData );
        }


        /// <summary>
        /// Reading "10;6;1;S1;KV1": the outer count 10 takes "6;1;S1;KV1"; 6 marks where the value
        /// starts, giving "V1"; then "1;S" and "1;K" yield section S and key K. The loop stops when
        /// one character or none is left.
        /// </summary>
        void Import( string data )
        {
            while (data.Length > 1)
            {
                var name = GetEntry( ref data );
                AddSection( name );
            }
        }

        /// <summary>
        /// A wrapper with no semicolon is ignored; a malformed count throws from Convert.ToInt32 or
        /// Substring.
        /// </summary>
        void AddSection( string rawSection, string value = null )
        {
            if (value == null)
            {
                var raws = rawSection.Split( Delimiter.ToCharArray(), 2 );
                if (raws.Length == 2)
                {
                    var index  = Convert.ToInt32( raws[0] );
                    rawSection = raws[1];
                    value      = rawSection.Substring( index );
                    AddSection( rawSection, value );
                }
            }
            else
            {
                var sectionName = GetEntry( ref rawSection );
                var key         = GetEntry( ref rawSection );
                TryAdd( sectionName, key, value );
            }
        }

        string GetEntry( ref string data )
        {
            var raws = data.Split( Delimiter.ToCharArray(), 2 );
            var length   = Convert.ToInt32( raws[0] );
            var name     = raws[1].Substring( 0, length );
            data = raws[1].Substring( length );
            return name;
        }

        /// <summary>
        /// Creates the section on first use; an existing key is overwritten.
        /// </summary>
        public void TryAdd( string sectionNameKey, string key, string value )
        {
            Dictionary<string, string> section;
            if (Bucket.TryGetValue( sectionNameKey, out section ))
            {
                try
                {
                    section[key] = value;
                }
                catch
                {
                    section.Add( key, value );
                }
            }
            else
            {
                section = new Dictionary<string, string>();
                section.Add( key, value );
                Bucket.Add( sectionNameKey, section );
            }
        }

        public void Clear()
        {
            Bucket = null;
            Bucket = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Copies the inner dictionaries out; the section names are not included.
        /// </summary>
        public Dictionary<string, string>[] Sections
        {
            get { return Bucket.Values.ToArray(); }
        }

        /// <summary>
        /// Returns null when either the section or the key is absent.
        /// </summary>
        public string Item( string sectionName, string key )
        {
            Dictionary<string, string> section;
            string value;

            if (Bucket.TryGetValue( sectionName, out section ))
            {
                if (section.TryGetValue( key, out value ))
                {
                    return value;
                }
            }
            return null;
        }
    }
}
