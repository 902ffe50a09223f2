/*
 * Reads and writes a flat string-to-object settings dictionary as one JSON file through
 * Newtonsoft.Json, embedding type names so values come back as their stored types. A nested binder
 * limits which named types the file may create: primitives, enums, a few system value types,
 * System.Collections.Generic types and types in the program's own namespace, checked recursively
 * through arrays and generic arguments. The path is fixed when an instance is made through one of
 * the two factory methods, and every later load or save uses it. File and JSON failures are logged
 * and turned into null or silence rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Settings
{
    public class SettingsFileProvider : ISettingsProvider
    {
        private const string SETTINGS_FILENAME = "PR3Settings.json";

        string fullFilename;

        /// <summary>
        /// Joins the folder with the fixed file name. Nothing is read or created here; the file is
        /// first touched by GetSettings or a save.
        /// </summary>
        public static SettingsFileProvider CreateOrLoadInternal(string path)
        {
            return new SettingsFileProvider(Path.Combine(path, SETTINGS_FILENAME));
        }

        /// <summary>
        /// Uses the given path exactly as passed, with no file name appended.
        /// </summary>
        public static SettingsFileProvider CreateOrLoadFile(string filename)
        {
            return new SettingsFileProvider(filename);
        }

        private SettingsFileProvider(string path)
        {
            this.fullFilename = path;
        }

        /// <summary>
        /// TypeNameHandling.Objects writes a $type property on each object, and on reading that
        /// property chooses the type to create, so the binder below decides which types may appear.
        /// </summary>
        private static JsonSerializerSettings _serializerSettings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, SerializationBinder = new SettingsTypeBinder() };

        private sealed class SettingsTypeBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                {
                    // JsonSerializationException derives from JsonException, so GetSettings
                    // catches this, logs it and returns null for the whole file: one rejected
                    // value loses every setting.
                    throw new JsonSerializationException($"Type {typeName} is not permitted in settings.");
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, e.g. int[] passes because int is
                // primitive.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    foreach (Type arg in type.GetGenericArguments())
                    {
                        if (!IsAllowed(arg))
                        {
                            return false;
                        }
                    }
                    // Once every argument passes, the open definition is tested, e.g. List<int>
                    // becomes List<>, allowed by namespace, and DateTime? becomes Nullable<>,
                    // matched directly.
                    type = type.GetGenericTypeDefinition();
                }
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Nullable<>))
                {
                    return true;
                }
                // A type with no namespace gets an empty string here, which matches neither test,
                // so it is rejected.
                string ns = type.Namespace ?? string.Empty;
                return ns == "System.Collections.Generic" || ns.StartsWith("Teltera.SG.ProtocolReporter3", StringComparison.Ordinal);
            }
        }

        public IDictionary<string, object> GetSettings()
        {
            try
            {
                // A missing file throws FileNotFoundException, an IOException, so a first run
                // yields null; callers must handle null.
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(this.fullFilename), _serializerSettings);
            }
            catch (IOException ioex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ioex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
            catch (NotSupportedException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
            catch (SecurityException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
            catch (JsonException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }

            // Reached only after one of the logged failures above.
            return null;
        }

        /// <summary>
        /// Writes only the six general values; because the file is overwritten, any other keys it
        /// held are lost. Returns true only when the write succeeds.
        /// </summary>
        public bool SaveSettingsExport(SettingsManager settings)
        {
            var sv = new Dictionary<string, object>();
            
            sv["General_ContributorMode"] = settings.GeneralSettings.ContributorMode;
            sv["General_UserName"] = settings.GeneralSettings.ContributorUsername;
            sv["General_DefaultINFCIRC"] = settings.GeneralSettings.DefaultINFCIRC;
            sv["General_DefaultState"] = settings.GeneralSettings.DefaultState;
            sv["General_DefaultAsOfDate"] = settings.GeneralSettings.DefaultAsOfDate;
            sv["General_DefaultEIFDate"] = settings.GeneralSettings.DefaultEIFDate;

            try
            {
                File.WriteAllText(this.fullFilename, JsonConvert.SerializeObject(sv, _serializerSettings));
                return true;
            }
            catch (IOException ioex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ioex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
            catch (NotSupportedException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
            catch (SecurityException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }

            return false;
        }

        /// <summary>
        /// Every value must be of a type the binder accepts, or the next GetSettings call will fail
        /// and return null. Write failures are only logged, so the caller gets no signal.
        /// </summary>
        public void SaveSettings(IDictionary<string, object> settings)
        {
            try
            {
                File.WriteAllText(this.fullFilename, JsonConvert.SerializeObject(settings, _serializerSettings));
            }
            catch (IOException ioex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ioex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
            catch (NotSupportedException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
            catch (SecurityException ex)
            {
                LoggingWrapper.Error($"Error loading settings from {this.fullFilename}", ex);
            }
        }
    }
}
