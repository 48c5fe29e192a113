/*
 * Marks a file as class B when any line that contains "@defgroup" also contains "CLASS_B"; the
 * whole file is read even after a match, and the result is never reset to false.
 */
using System;
using System.Linq;
using System.IO;

namespace Regenerate
{
    public class ClassBFiles
    {
        public bool IsThisFileClassB(string filename)
        {
            bool retVal=false;
            string Line;
            StreamReader sr = new StreamReader(filename);
            while (!sr.EndOfStream)
            {
                Line = sr.ReadLine().TrimStart();
                if (Line.Contains("@defgroup"))
                {
                    if (Line.Contains("CLASS_B"))
                    {
                        retVal = true;
                    }
                }
            }
            sr.Close();
            return retVal;
        }
    }
}
