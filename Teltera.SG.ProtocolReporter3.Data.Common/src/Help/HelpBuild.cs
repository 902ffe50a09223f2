/*
 * Remembers, per assembly full name, the assembly version seen at the last help build, and
 * persists that map as JSON in HelpBuild.json under the given directory. The constructor loads any
 * existing file. NeedsUpdate compares a loaded assembly against the map, and
 * RememberAssemblyVersion records the assembly's current version. Nothing reaches disk until
 * SaveFile is called.
 */
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
    public class HelpBuild
    {
        /// <summary>
        /// The name of the file with the help build data
        /// </summary>
        private const string filename = "HelpBuild.json";

        /// <summary>
        /// The path to place the file
        /// </summary>
        private string _path;

        /// <summary>
        /// The path+filename of the file
        /// </summary>
        public string File { get; private set; }

        public HelpBuild(string path)
        {
            _path = path;
            File = Path.Combine(_path, filename);
            LoadFile();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this logger and the empty map
        /// below are ready when the constructor calls LoadFile.
        /// </summary>
        Logger log = LogManager.GetCurrentClassLogger();

        // the data
        Dictionary<string, Version> data = new Dictionary<string, Version>();

        public void ResetData()
        {
            data.Clear();
        }

        public void RememberAssemblyVersion(Assembly asm)
        {
            data[asm.FullName] = asm.GetName().Version;
        }

        public bool NeedsUpdate(Assembly asm)
        {
            if (!data.ContainsKey(asm.FullName) || data[asm.FullName] != asm.GetName().Version)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// With no file, or when reading or parsing throws, data stays the empty map; a file
        /// holding JSON null also ends with an empty map.
        /// </summary>
        private void LoadFile()
        {
            if (!System.IO.File.Exists(File))
            {
                return;
            }

            try
            {
                string json = System.IO.File.ReadAllText(File);
                data = JsonConvert.DeserializeObject<Dictionary<string, Version>>(json);
                if (data == null)
                {
                    data = new Dictionary<string, Version>();
                }
            }
            catch (JsonException e)
            {
                log.Error(String.Format("Error deserializing JSON for file {0}", File), e);
            }
            catch (IOException e)
            {
                log.Error(String.Format("Error reading file {0}", File), e);
            }
        }

        public void SaveFile()
        {
            try
            {
                string json = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All
                });
                System.IO.File.WriteAllText(File, json);
            }
            catch (JsonException e)
            {
                log.Error(String.Format("Error serializing JSON for file {0}", File), e);
            }
            catch (IOException e)
            {
                log.Error(String.Format("Error writing file {0}", File), e);
            }
        }
    }
}
