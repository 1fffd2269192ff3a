using System;
using System.Linq;
using System.IO;

namespace Tools.Sys
{
    /// <summary>
    /// Builds paths relative to a base folder, comparing folder names without regard to case.
    /// </summary>
    public class IOService
    {
        /// <summary>
        /// Vrne "relativno" pot do ciljne datoteke.
        /// Npr
        /// Če je mainDirPath = "C:\UpDir\MainDir"  in
        /// absoluteFilePath = "C:\Data\File.jpg" potem je
        /// vrnjena vrednost "..\..\Data\File.jpg"
        /// </summary>
        public static string EvaluateRelativePath(string mainDirPath, string absoluteFilePath)
        {
            return EvaluateRelativePath(mainDirPath, absoluteFilePath, true);
        }

        /// <summary>
        /// Vrne "relativno" pot do ciljne datoteke.
        /// Npr
        /// Če je mainDirPath = "C:\UpDir\MainDir"  in
        /// absoluteFilePath = "C:\Data\File.jpg" potem je
        /// vrnjena vrednost "..\..\Data\File.jpg"
        /// 
        /// Če je
        /// goUpMainDir = true potem se lahko izrisuje tudi gor od maindir
        /// goUpMainDir = false izrisuje le do vključno maindir, padre katerih se ne upošteva
        /// </summary>
        public static string EvaluateRelativePath(string mainDirPath, string absoluteFilePath, bool goUpMainDir)
        {
            // Surrounding separators are trimmed so "C:\A\" and "C:\A" give the same sections.
            string[] mainDirSections = mainDirPath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] absFilePathSections = absoluteFilePath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

            int equalSectionCount = 0;

            for (int i = 0; i < Math.Min(mainDirSections.Length, absFilePathSections.Length); i++)
            {
                if (mainDirSections[i].ToLower().Equals(absFilePathSections[i].ToLower()))
                    equalSectionCount++;
                else
                    break;
            }

            // With no common root, such as another drive, no relative path exists and the absolute
            // path is returned.
            if (equalSectionCount == 0)
            {
                return absoluteFilePath;
            }

            string relativePath = String.Empty;
            // One ".." per base-folder section past the shared part; with base "C:\UpDir\MainDir"
            // and file "C:\Data\File.jpg" the common count is 1, giving "..\.." and then
            // "\Data\File.jpg".
            for (int i = equalSectionCount; i < mainDirSections.Length; i++)
            {
                if (i > equalSectionCount)
                    relativePath += Path.DirectorySeparatorChar;
                // When climbing above the base folder is not allowed, any needed ".." makes the
                // method fall back to the absolute path.
                if (goUpMainDir== false)
                    return absoluteFilePath;
                relativePath += "..";
            }

            // A file inside the base folder gets a leading "." so the result starts with ".\".
            if (relativePath.Length == 0)
                relativePath = ".";

            for (int i = equalSectionCount; i < absFilePathSections.Length; i++)
            {
                relativePath += Path.DirectorySeparatorChar;
                relativePath += absFilePathSections[i];
            }

            return relativePath;
        }
    }
}
