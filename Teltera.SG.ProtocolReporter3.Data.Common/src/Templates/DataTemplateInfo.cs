/*
 * Holds a data template's ID, display name and icon. The icon is read once, in the constructor,
 * from an embedded resource of the assembly that called the constructor, and it is null when
 * loading fails.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    public class DataTemplateInfo
    {
        public string ID { get; private set; }

        public string DisplayName { get; private set; }

        public Bitmap Icon { get; private set; }

        public DataTemplateInfo(string id, string displayName, string iconPath)
        {
            ID = id;
            DisplayName = displayName;
            // GetCallingAssembly resolves to the assembly whose code invoked this constructor, so
            // iconPath must be the name of a manifest resource inside that assembly.
            Icon = GetIcon(Assembly.GetCallingAssembly(), iconPath);
        }

        
        private Bitmap GetIcon(Assembly assembly, string path)
        {
            if (assembly == null)
                return null;
            try
            {
                // Any of the four exception types caught below is logged with the resource path
                // and assembly name and leaves Icon null; other exceptions reach the constructor's
                // caller.
                return new Bitmap(assembly.GetManifestResourceStream(path));
            }
            catch (ArgumentException ex)
            {
                LoggingWrapper.Error(string.Format("Failed loading resource {0} from assembly {1}", path, assembly.FullName), ex);
                return null;
            }
            catch (IOException ex)
            {
                LoggingWrapper.Error(string.Format("Failed loading resource {0} from assembly {1}", path, assembly.FullName), ex);
                return null;
            }
            catch (BadImageFormatException ex)
            {
                LoggingWrapper.Error(string.Format("Failed loading resource {0} from assembly {1}", path, assembly.FullName), ex);
                return null;
            }
            catch (NotImplementedException ex)
            {
                LoggingWrapper.Error(string.Format("Failed loading resource {0} from assembly {1}", path, assembly.FullName), ex);
                return null;
            }
        }
    }
}
