/*
 * Base class for the table row types. It gives them a Fill hook and helpers that split a
 * pipe-joined result and turn a slice of it into a row object, which is kept only when its id is
 * new. The two AddClass variants differ only in keeping the seen ids in a separate list or as
 * dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace DataSql
{
    [Serializable]
    public abstract class MotherSqlClass
    {
        public const string ID = "id";
        public const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public MotherSqlClass()
        {

        }

        /// <summary>
        /// Empty in the base; the row classes override it to read values by index.
        /// </summary>
        public virtual void Fill(List<string> result)
        {
        }

        /// <summary>
        /// Splits on '|': "3|abc|7" gives three entries, and an empty string gives one empty entry.
        /// </summary>
        public static List<string> SplitString(string str)
        {
            return str.Split('|').ToList();
        }

        /// <summary>
        /// Fills a new T from source[startRange] through source[startRange+nbToPick-1], then reads
        /// its id at source[startRange+positionID]; for example startRange 3 with positionID 0 uses
        /// source[3]. It returns false and adds nothing when that text is not an integer, the id
        /// was seen already, or positionID is negative; newClass is filled whenever Fill succeeds.
        /// </summary>
        public bool AddClass<T>(List<string> source, List<T> listClass, List<int> listId, int startRange, int nbToPick, out T newClass, int positionID = 0) where T : MotherSqlClass, new()
        {

            int id = -1;
            newClass = new T();
            newClass.Fill(source.GetRange(startRange, nbToPick));

            if (int.TryParse(source[startRange + positionID], out id))
            {
                if (listId.Contains(id) || positionID < 0)//si la classe existe déjà, elle est déjà dans la liste d'id
                {
                    return false;
                }
                else
                {
                    listId.Add(id);
                    listClass.Add(newClass);
                    return true;
                }

            }
            return false;
        }
        public bool AddClass<T>(List<string> source, Dictionary<int, T> dicoClass, int startRange, int nbToPick, out T newClass, int positionID = 0) where T : MotherSqlClass, new()
        {
            int id = -1;
            newClass = new T();
            newClass.Fill(source.GetRange(startRange, nbToPick));
            if (int.TryParse(source[startRange + positionID], out id))
            {
                // Same rule as the list version, with the dictionary keys serving as the set of
                // seen ids.
                if (dicoClass.ContainsKey(id) || positionID < 0)
                {
                    return false;
                }
                else
                {
                    dicoClass.Add(id, newClass);
                    return true;
                }

            }
            return false;
        }

    }

}
