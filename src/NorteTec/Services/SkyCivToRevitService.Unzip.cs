/*
 * Extracts a zip archive into a folder beside it that is named after the archive. It returns that
 * folder plus the archive-relative paths of a .json entry and a .rvt entry. Entries that resolve
 * outside the folder are not written.
 */
using System;
using System.IO;
using System.IO.Compression;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using NorteTec.Models;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {     


        public (string extractPath, string jsonPath, string rvtPath) UnzipFiles(string zipPath)
        {

            string jsonPath = "";
            string rvtPath = "";

            // For C:\in\model.zip this gives C:\in\model; CreateDirectory returns the existing
            // folder if it is already there.
            DirectoryInfo extractPath = Directory.CreateDirectory(Path.GetDirectoryName(zipPath) + "\\" + Path.GetFileNameWithoutExtension(zipPath));

            string destinationDirectoryFullPath = extractPath.FullName;

            // The trailing separator makes the later StartsWith test reject siblings such as
            // C:\in\model2.
            if (!destinationDirectoryFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                destinationDirectoryFullPath += Path.DirectorySeparatorChar;

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {

                foreach (ZipArchiveEntry file in archive.Entries)
                {

                    // GetFullPath collapses ".." segments, so the prefix test sees the real
                    // target.
                    string completeFileName = Path.GetFullPath(Path.Combine(destinationDirectoryFullPath, file.FullName));

                    if (file.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        // The last matching entry wins, the path stays archive-relative, and it
                        // stays empty if none matches.
                        jsonPath = file.FullName;
                    }


                    if (file.FullName.EndsWith(".rvt", StringComparison.OrdinalIgnoreCase))
                    {
                        rvtPath = file.FullName;
                    }

                    // A folder entry has no name; each file's folder is created before it is written.
                    if (file.Name != "" && completeFileName.StartsWith(destinationDirectoryFullPath, StringComparison.Ordinal))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                        // Overwrite is on, so files from an earlier extraction are replaced.
                        file.ExtractToFile(completeFileName, true);
                    }
                }

            }

            return (
            extractPath: destinationDirectoryFullPath,
            jsonPath: jsonPath,
            rvtPath: rvtPath);

        }

    }
}
