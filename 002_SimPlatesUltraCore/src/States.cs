/*
 * Loads US_State rows into vecStates and resolves them both ways: short code to full name, and
 * full name to a Safelog MasterId stored in nCode. Initial must run first.
 */
using System;
using System.Collections.Generic;
using Vici.CoolStorage;

namespace SimPlatesUltra.Core
{
    public class States
    {
        const string baseSqlQuery = "SELECT nCode, strCode, strName FROM US_State";
        public List<State> vecStates = new List<State>();
        /// <summary>
        /// Appends without clearing, so a second call duplicates every state.
        /// </summary>
        public void Initial() 
        {                        
            var list = CSDatabase.RunQuery<State>(baseSqlQuery);
            foreach (var state in list)
            {
                vecStates.Add(state);
            }                         
        }

        public string GetFullStateName(string strStateShort) 
        {
            for (int i = 0; i < vecStates.Count; i++)
            {
                if (vecStates[i].strCode.Equals(strStateShort))
                {
                    return vecStates[i].strName;
                }
            }
            return "?";
        }

        /// <summary>
        /// Passes the full name, so Safelog Cou1 must hold full names, and unmatched states get 0.
        /// Safelogs.Initial must have run first.
        /// </summary>
        public void FillStates(Safelogs logs) 
        {
            for (int i = 0; i < vecStates.Count; i++)
            {
                vecStates[i].nCode = logs.GetCountryCodeFromUSState(vecStates[i].strName);
            }
        }
    }
}
