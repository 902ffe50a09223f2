/*
 * Reads a typed value out of a control's data context by reflection, looking up a public property
 * by name and type, so callers need not know the data context's class. A failed lookup or cast
 * gives the default value, which is null for these reference types, rather than an exception.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions {
    public static class DataContextHelper {
        private static readonly object[] emptyObjectArray = new Object[] { };
        private const string SelectedDeclarationKey = "SelectedDeclaration";
        private const string EntryKey = "Entry";
        #region Implementation

        private static TConversion GetValue<TBase, TConversion>(object dataContext, string propertyName) {
            if (dataContext != null) {
                Type dataContextType = dataContext.GetType();
                // The property is looked up with TBase as its type. A missing property or a null
                // data context returns the default without logging.
                var propertyInfo = dataContextType.GetProperty(propertyName, typeof(TBase));

                if (propertyInfo != null) {
                    try {
                        // A value of type TBase that is not a TConversion throws
                        // InvalidCastException here, which is logged and turned into the default;
                        // a null value simply casts to null.
                        return (TConversion)propertyInfo.GetValue(dataContext, emptyObjectArray);
                    }
                    catch (InvalidCastException ex) {
                        LoggingWrapper.Warn(string.Format("Could not get value {0} from DataContext {1}", propertyName, dataContextType.FullName), ex);
                    }
                    catch (TargetException ex) {
                        LoggingWrapper.Warn(string.Format("Could not get value {0} from DataContext {1}", propertyName, dataContextType.FullName), ex);
                    }
                    catch (TargetInvocationException ex) {
                        // This exception wraps one thrown inside the property's getter.
                        LoggingWrapper.Warn(string.Format("Could not get value {0} from DataContext {1}", propertyName, dataContextType.FullName), ex);
                    }
                    catch (MemberAccessException ex) {
                        LoggingWrapper.Warn(string.Format("Could not get value {0} from DataContext {1}", propertyName, dataContextType.FullName), ex);
                    }
                }
            }

            return default(TConversion);
        }
        #endregion

        #region Public API

        public static T GetSelectedDeclaration<T>(Control parent) where T : PR3Declaration {
            return GetValue<PR3Declaration, T>(parent.DataContext, SelectedDeclarationKey);
        }

        public static T GetEntry<T>(this Control parent) where T : PR3Entry {
            // Reads the property named Entry from the control's data context;
            // GetSelectedDeclaration does the same with SelectedDeclaration.
            return GetValue<PR3Entry, T>(parent.DataContext, EntryKey);
        }

        #endregion
    }
}
