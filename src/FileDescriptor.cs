/*
 * Builds one makefile dependency entry per source file. ProcessFile derives the object name,
 * records the source path and collects the include tree against the list of known headers.
 * GetDescriptor then writes the object, the source and each resolved header as backslash-continued
 * lines, so ProcessFile must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Regenerate
{
    public class FileDescriptor
    {
        public string FullPath = "";
        public string ObjFile = "";
        public List<IncludeFile> Includes = new List<IncludeFile>();
        
        
        public void ProcessFile(string full_path, string[] all_headers)
        {
            string ObjFile;
            // Keeps the name after the last separator and cuts it at the last dot, so a path
            // ending in "drivers\main.c" gives "main", then "main.obj".
            ObjFile = full_path.Substring(full_path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            ObjFile = ObjFile.Substring(0, ObjFile.LastIndexOf('.'));
            ObjFile += ".obj";
            this.FullPath = full_path;
            this.ObjFile = ObjFile;
            ExtractIncludes(Includes, full_path, all_headers);
        }

        public string[] GetDescriptor()
        {
            List<string> Lines = new List<string>();
            Lines.Add(ObjFile + " : " + FullPath + " \\");
            foreach (IncludeFile f in Includes )
            {
                Lines.Add("  " + f.FullPath + " \\");
            }
            return Lines.ToArray();
        }


        /// <summary>
        /// Walks the includes depth-first. Each new resolved header is added to input_list and then
        /// scanned itself, so the list ends with the transitive includes in the order they were
        /// found. The check on FullPath also stops include cycles from recursing forever.
        /// </summary>
        public void ExtractIncludes(List<IncludeFile> input_list, string filename, string[] Fullpathlist)
        {
            string Line;
            StreamReader sr = new StreamReader(filename);
            while (!sr.EndOfStream)
            {
                Line = sr.ReadLine().TrimStart();
                if (Line.StartsWith("#include")) {
                    IncludeFile inf = new IncludeFile();
                    // Skips the nine characters of "#include" and the one after it, then turns
                    // double quotes into spaces and trims, so #include "foo.h" yields foo.h.
                    inf.HeaderFile = Line.Substring(9).Replace('\"',' ').Trim();
                    inf.FullPath = GetFullHeaderPath(inf.HeaderFile, Fullpathlist);
                    // A name that matches no known header gets an empty FullPath and is left out,
                    // so it adds no dependency.
                    if (!input_list.Any(i => i.FullPath==inf.FullPath) && 
                        !String.IsNullOrEmpty(inf.HeaderFile) && 
                        !String.IsNullOrEmpty(inf.FullPath)) 
                    {
                        input_list.Add(inf);
                        ExtractIncludes(input_list, inf.FullPath, Fullpathlist);
                    }
                }
            }
            sr.Close();
        }

        /// <summary>
        /// Returns the first header path that ends in the name after a folder separator, or an
        /// empty string when none does; "io.h" does not match "gpio.h".
        /// </summary>
        public string GetFullHeaderPath(string header, string [] Fullpathlist)
        {
            string retVal = "";
            string [] filtered;
            filtered = Array.FindAll(Fullpathlist, s=> s.EndsWith(Path.DirectorySeparatorChar + header, StringComparison.Ordinal) );
            if(filtered != null)
                if(filtered.Length > 0 ) retVal = filtered[0];
            return retVal;
        }
    }
}
