/*
 * Expands Firefox profile placeholders in a path template into one path per profile folder listed
 * in a profiles ini file. ReplaceFirefoxProfilePath expands known tags in the ini path, then calls
 * the two Get methods to obtain roaming and local folders. Both Get methods parse the ini the same
 * way and differ only in the base folder used for relative entries.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FunctionNano
{
    public class ProgramSpecific
    {
        public const string FirefoxProfilePath = "%FIREFOXPROFILE%";
        public const string FirefoxLocalProfilePath = "%FIREFOXLOCALPROFILE%";


        public static string[] GetLocalProfilePathFolders(string pathToIniFileWithProfiles)
        {
            var listOfPathes = new List<string>();
            if (!File.Exists(pathToIniFileWithProfiles))
                throw new FileNotFoundException("ProfileFileNotFound");
            var lines = File.ReadAllLines(pathToIniFileWithProfiles);
            // Each "[Profile" header at i is read together with the lines at i+2 (relative flag)
            // and i+3 (path), so the layout of each section is fixed by position.
            for (int i = 0; i < lines.Length - 1; i++)
            {
                if (!lines[i].Contains("[Profile"))
                {
                    continue;
                }

                // Any "1" anywhere on that line marks the entry as relative.
                bool isRelative = lines[i + 2].Contains("1");
                // The first five characters are dropped, so "Path=Profiles/abc" becomes
                // "Profiles/abc" and then "Profiles\abc".
                var resultingPath = lines[i + 3].Remove(0, 5);
                resultingPath = resultingPath.Replace("/", @"\");

                if (isRelative)  //path is relative to programpath, so we need to add it
                {
                    // Relative local entries are rooted at LocalApplicationData\Mozilla\FireFox
                    // rather than at the ini file's folder.
                    string appdatalocal = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string path = Path.Combine(appdatalocal, @"Mozilla\FireFox");
                    path = Path.Combine(path, resultingPath);
                    listOfPathes.Add(path);
                }
                else
                {
                 listOfPathes.Add(resultingPath);
                }
            }
            return listOfPathes.ToArray();
        }


        public static string[] GetRoamingProfilePathFolders(string pathToIniFileWithProfiles)
        {
            var listOfPathes = new List<string>();
            if (!File.Exists(pathToIniFileWithProfiles))
                throw new FileNotFoundException("ProfileFileNotFound");
            var lines = File.ReadAllLines(pathToIniFileWithProfiles);
            for (int i = 0; i < lines.Length-1; i++)
            {
                if (!lines[i].Contains("[Profile"))
                {
                    continue;
                }

                bool isRelative = lines[i + 2].Contains("1");
                var resultingPath = lines[i + 3].Remove(0, 5);
                resultingPath = resultingPath.Replace("/", @"\");

                if (isRelative)  //path is relative to programpath, so we need to add it
                {
                    // Relative roaming entries are rooted at the directory that holds the ini
                    // file.
                    listOfPathes.Add(Path.Combine(Path.GetDirectoryName(pathToIniFileWithProfiles), resultingPath));
                }
                else
                {
                 listOfPathes.Add(resultingPath);
                }
            }
            return listOfPathes.ToArray();
        }


        internal static string[] ReplaceFirefoxProfilePath(string pathToIniFileWithProfiles, string whereToReplace)
        {
            // With neither placeholder present, the template comes back unchanged as a one-element
            // array and the ini file is never read.
            if (!whereToReplace.Contains(FirefoxProfilePath)&& !whereToReplace.Contains(FirefoxLocalProfilePath))
                return new string[] {whereToReplace};

            else
            {
                //Replace profilepath of firefox with official xml definitions
                foreach (var key in XmlPrograms.BasicKnownXmlTags.Keys)
                {
                    // Each known key in the ini path is swapped for its folder before the file is
                    // read.
                    var folder = XmlPrograms.BasicKnownXmlTags[key];
                    if (pathToIniFileWithProfiles.Contains(key))
                        pathToIniFileWithProfiles = pathToIniFileWithProfiles.Replace(key, folder);

                }
                var result = new List<string>();
                // The template gets one copy per roaming folder, but only if it holds the roaming
                // placeholder; otherwise this loop adds nothing.
                var listOfResultingPathes = GetRoamingProfilePathFolders(pathToIniFileWithProfiles); //get Path
                                                                                            
                
                foreach (var path in listOfResultingPathes)
                {
                     if (whereToReplace.Contains(FirefoxProfilePath))
                        result.Add(whereToReplace.Replace(FirefoxProfilePath, path));
                }

                // The ini file is read and parsed a second time here, for the local folders.
                listOfResultingPathes = GetLocalProfilePathFolders(pathToIniFileWithProfiles);  


                foreach (var path in listOfResultingPathes)
                {
                    if (whereToReplace.Contains(FirefoxLocalProfilePath))
                        result.Add(whereToReplace.Replace(FirefoxLocalProfilePath, path));
                }
                // Roaming expansions come first, then local ones; a template with both
                // placeholders yields entries that each still carry the other placeholder.
                return result.ToArray();

            }


        }

    }
}
