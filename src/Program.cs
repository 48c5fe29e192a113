/*
 * Scans the project's source folder for .c, .s, .s37, .asm and .h files. It hashes the class B
 * files with SHA-256 into a generated ClassB_Signature.h, lists the .c paths in Sources.lnt, and
 * fills makefile_template.dat to produce source_makefile. The temporary hash list must be written
 * and closed before it is read back for the system hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Regenerate
{
    /// <summary>
    /// Run from tools\Utilities; the project root is taken as two folders above the working
    /// directory.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {

            List<string> ClassB_Files = new List<string>();

            Console.WriteLine("Makefile Builder version " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
            string Folder;
            Folder = Directory.GetCurrentDirectory();
            // This only prints a warning, and execution continues. The two trims below still cut
            // two folders.
            if (!Folder.EndsWith("Utilities")) {
                Console.WriteLine("PathBuilder requires to be located under \\tools\\Utilities  folder !!!");
            }

            // Each trim drops the last path segment, so C:\work\proj\tools\Utilities becomes
            // C:\work\proj, which is then used as root.
            Folder = Folder.Substring(0, Folder.LastIndexOf(Path.DirectorySeparatorChar));
            Folder = Folder.Substring(0, Folder.LastIndexOf(Path.DirectorySeparatorChar));

            string All_Template = Path.Combine(Folder, "makefile_template.dat");
            string FinalFile = Path.Combine(Folder, "source", "source_makefile");
            string SourceLnt = Path.Combine(Folder, "source", "Sources.lnt");
            string root = Folder;

            Folder = Path.Combine(Folder, "source");
            
            Console.WriteLine("Getting .C Files!!");
            string[] CFiles = Directory.GetFiles(Folder, "*.c", SearchOption.AllDirectories);

            Console.WriteLine("Getting .S Files!!");
            string[] SFiles = Directory.GetFiles(Folder, "*.s", SearchOption.AllDirectories);

            Console.WriteLine("Getting .S37 Files!!");
            string[] S37Files = Directory.GetFiles(Folder, "*.s37", SearchOption.AllDirectories);

            Console.WriteLine("Getting .ASM Files!!");
            string[] AsmFiles = Directory.GetFiles(Folder, "*.asm", SearchOption.AllDirectories);

            Console.WriteLine("Getting .h Files!!");
            string[] Headers = Directory.GetFiles(Folder, "*.h", SearchOption.AllDirectories);

            Console.WriteLine("");
            Console.WriteLine("Processing Class B Files!!");

            string ClassBSignatureFile = Path.Combine(Folder, "ClassB_Signature.h");
            string SignatureTempFile = Path.Combine(Folder, "ClassB_Signature.txt");

            // project_specific_settings is added unconditionally and first, so it is always the
            // first line of the hash list.
            ClassB_Files.Add(Path.Combine(root, "project_specific_settings"));
            ClassBFiles cbf = new ClassBFiles();
            // The scan order (.c, .h, .s, .s37, .asm, each in GetFiles order) fixes the line order
            // of the hash list, and with it the system hash.
            foreach (string f_file in CFiles)
            {
                if (cbf.IsThisFileClassB(f_file))
                    ClassB_Files.Add(f_file);
            }


            foreach (string f_file in Headers)
            {
                if (cbf.IsThisFileClassB(f_file))
                    ClassB_Files.Add(f_file);
            }

            foreach (string f_file in SFiles)
            {
                if (cbf.IsThisFileClassB(f_file))
                    ClassB_Files.Add(f_file);
            }

            foreach (string f_file in S37Files)
            {
                if (cbf.IsThisFileClassB(f_file))
                    ClassB_Files.Add(f_file);
            }

            foreach (string f_file in AsmFiles)
            {
                if (cbf.IsThisFileClassB(f_file))
                    ClassB_Files.Add(f_file);
            }

            // One SHA256 instance is reused for every file and for the final system hash.
            SHA256 mySHA256 = SHA256Managed.Create();

            // The temporary .txt gets one line per class B file. The system hash covers these
            // exact bytes, not the generated header.
            StreamWriter classb_temp = new StreamWriter(SignatureTempFile);
            foreach (string fileName in ClassB_Files)
            {
                FileStream fileCheckStream = System.IO.File.OpenRead(fileName);
                // BitConverter yields "AB-CD-..."; removing the dashes leaves 64 hex digits. Only
                // the file name after the last separator is appended, so the folder never enters
                // the line.
                string SHA256Word = "//  SHA256: " + BitConverter.ToString(mySHA256.ComputeHash(fileCheckStream)).Replace("-", "") + " " + fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                Console.WriteLine(SHA256Word);
                classb_temp.WriteLine(SHA256Word);
                fileCheckStream.Close();
            }
            classb_temp.Close();

            StreamWriter classb_file = new StreamWriter(ClassBSignatureFile);
            classb_file.WriteLine("/**");
            classb_file.WriteLine(" *  @file");
            classb_file.WriteLine(" *");
            classb_file.WriteLine(" *  @brief This file contains the Class B Signature for this project.");
            classb_file.WriteLine(" *");
            classb_file.WriteLine(" *  @details Tool version:" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
            classb_file.WriteLine(" *");
            classb_file.WriteLine(" *  @copyright  Copyright 2016. Example Appliances Inc. All rights reserved - CONFIDENTIAL");
            classb_file.WriteLine(" */");
            classb_file.WriteLine("//---------------------------------------------------------------------------------------------------------------------");
            classb_file.WriteLine("//---------------------------------------------------------------------------------------------------------------------");
            classb_file.WriteLine("#ifndef CLASSB_SIGNATURE_H_");
            classb_file.WriteLine("    #define CLASSB_SIGNATURE_H_");
            classb_file.WriteLine("");
            classb_file.WriteLine("// Class B Files found in this project:");

            // Each file is hashed again here, giving the same lines as the temporary file if
            // nothing changed between the two passes.
            foreach (string fileName in ClassB_Files)
            {
                FileStream fileCheckStream = System.IO.File.OpenRead(fileName);
                string SHA256Word = "//  SHA256: " + BitConverter.ToString(mySHA256.ComputeHash(fileCheckStream)).Replace("-", "") + " " + fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                classb_file.WriteLine(SHA256Word);
                fileCheckStream.Close();
            }

            Console.WriteLine("Reading back");
            FileStream SignatureStream = System.IO.File.OpenRead(SignatureTempFile);
            byte[] hashBytes = mySHA256.ComputeHash(SignatureStream); 
            // Replacing every dash with ",0x" turns "AB-CD" into "0xAB,0xCD". This gives a 32-byte
            // C initializer for CLASSB_SIGNATURE.
            string shaString = "0x" + BitConverter.ToString(hashBytes).Replace("-", ",0x");
            Console.WriteLine("");
            Console.WriteLine("System SHA256: " + BitConverter.ToString(hashBytes).Replace("-", ""));
            classb_file.WriteLine("");
            classb_file.WriteLine("// System SHA256: " + BitConverter.ToString(hashBytes).Replace("-", ""));
            classb_file.WriteLine("#define CLASSB_SIGNATURE {" + shaString + "};");

            SignatureStream.Close();

            classb_file.WriteLine("");
            classb_file.WriteLine("#endif // CLASSB_SIGNATURE_H_");
            classb_file.Close();
            // Once its hash is written, the temporary list is removed and only the header remains.
            if (System.IO.File.Exists(SignatureTempFile))
            {
                System.IO.File.Delete(SignatureTempFile);
            }

            Console.WriteLine("");
            // The object order follows .c, .s, .s37, .asm. Headers are not objects; they appear
            // only as dependencies.
            List<FileDescriptor> descs = new List<FileDescriptor>();

            Console.WriteLine("Processing .C Files!!");
            foreach (string fileName in CFiles)
            {
                FileDescriptor new_file = new FileDescriptor();
                new_file.ProcessFile(fileName, Headers);
                descs.Add(new_file);
            }

            Console.WriteLine("Processing .S Files!!");
            foreach (string fileName in SFiles)
            {
                FileDescriptor new_file = new FileDescriptor();
                new_file.ProcessFile(fileName, Headers);
                descs.Add(new_file);
            }

            Console.WriteLine("Processing .S37 Files!!");
            foreach (string fileName in S37Files)
            {
                FileDescriptor new_file = new FileDescriptor();
                new_file.ProcessFile(fileName, Headers);
                descs.Add(new_file);
            }

            Console.WriteLine("Processing .ASM Files!!");
            foreach (string fileName in AsmFiles)
            {
                FileDescriptor new_file = new FileDescriptor();
                new_file.ProcessFile(fileName, Headers);
                descs.Add(new_file);
            }

            Console.WriteLine("Generating Source.lnt !!");
            // Setting attributes to Normal clears a read-only flag so the StreamWriter below can
            // overwrite the existing file.
            if (System.IO.File.Exists(SourceLnt))
            {
                System.IO.File.SetAttributes(SourceLnt, FileAttributes.Normal);
            }
            StreamWriter sw_sources = new StreamWriter(SourceLnt);
            // Only .c files go into Sources.lnt, one full path per line.
            foreach (string fileName in CFiles)
            {
                sw_sources.WriteLine(fileName);
            }
            sw_sources.Close();


            Console.WriteLine("Generating source_makefile!!");

            if (System.IO.File.Exists(FinalFile))
            {
                System.IO.File.SetAttributes(FinalFile, FileAttributes.Normal);
            }

            StreamWriter swfinal = new StreamWriter(FinalFile);
            StreamReader rd = new StreamReader(All_Template);
            string Line;
            Console.WriteLine("Copying Header!!");
            Line = "";
            // Copies template lines up to the first one containing @Objects@. The marker itself is
            // not written, and Line keeps it, so the next copy loop resumes after it.
            while (!Line.Contains("@Objects@") && !rd.EndOfStream)
            {
                Line = rd.ReadLine();
                if (!Line.Contains("@Objects@"))
                    swfinal.WriteLine(Line);
            }

            Console.WriteLine("Adding Objects!!");
            string Tempstring;
            // With a.obj, b.obj and c.obj this writes "ALL :  a.obj \", "  b.obj \", "  c.obj".
            // Only the first gets the target name, and every line but the last gets a
            // continuation.
            for (int i = 0; i < descs.Count; i++)
            {
                Tempstring = "";
                if (i == 0) Tempstring += "ALL :  "; else Tempstring += "  ";
                Tempstring += descs[i].ObjFile;
                if (i < descs.Count - 1) Tempstring += " \\";
                swfinal.WriteLine(Tempstring);
            }


            // Copies the section after @Objects@ up to the line containing @Depends, again
            // dropping the marker.
            while (!Line.Contains("@Depends") && !rd.EndOfStream)
            {
                Line = rd.ReadLine();
                if (!Line.Contains("@Depends"))
                    swfinal.WriteLine(Line);
            }

            Console.WriteLine("Adding Dependencies!!");
            // The last line of each descriptor block ends in a backslash, so the two-space line
            // written after it closes that continued rule.
            for (int i = 0; i < descs.Count; i++)
            {
                foreach (string DependencyLine in descs[i].GetDescriptor())
                {
                    swfinal.WriteLine(DependencyLine);
                }
                swfinal.WriteLine("  ");
            }

            // Whatever follows @Depends in the template is copied unchanged.
            while (!rd.EndOfStream)
            {
                Line = rd.ReadLine();
                swfinal.WriteLine(Line);
            }

            rd.Close();
            swfinal.Close();


            Console.WriteLine("source_makefile generated !!");
        }
    }
}
