/*
 * Turns the loaded data plugins into menu trees whose leaf items each create one article through a
 * shared command. GetEntries and GetSubmissions follow the same steps. With exactly one plugin and
 * rollup requested, its articles form a flat list. Otherwise each plugin becomes a header item
 * with its icon and one child per article. Each leaf carries a parameter that names the plugin and
 * article ID, so one command instance serves every item. ImageSource turns a bitmap icon into a
 * WPF image for display.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Commands;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Models
{
    public class MenuViewModel
    {
        private BitmapImage _imageSource;
        public static IEnumerable<MenuViewModel> GetEntries(Window source, bool rollupSinglePlugin)
        {
            // Before plugins are initialized the method returns null, not an empty list, and
            // callers must allow for that.
            if (PluginManager.IsInitialized == false)
            {
                return null;
            }

            // This single command instance is shared by every leaf item. The parameter on each
            // item tells it which plugin and article to create.
            var command = new CreateEntryCommand(source);

            var menuItems = new List<MenuViewModel>();
            // Rollup needs both exactly one plugin and the flag. Two plugins, or one plugin with
            // the flag false, take the grouped branch.
            if (PluginManager.Current.Plugins.Count() == 1 & rollupSinglePlugin) {
                try
                {
                    // AddRange enumerates the lazy Select at once, so errors from GetEntryArticles
                    // or from building an item are raised inside this try.
                    menuItems.AddRange(PluginManager.Current.Plugins.First().ObjectFactory.GetEntryArticles().Select(article =>
                    {
                        // An article with ID 12 and display name Report is shown as "12 - Report".
                        string displayName = string.Format("{0} - {1}", article.ID, article.DisplayName);

                        var parameter = new CreateEntryCommand.CreateCommandParameter
                        {
                            Plugin = PluginManager.Current.Plugins.First(),
                            Article = article.ID
                        };
                        return new MenuViewModel(displayName, null, command, parameter);
                    }));
                }
                catch(Exception ex)
                {
                    Teltera.SG.ProtocolReporter3.Data.Common.Logging.LoggingWrapper.Error(String.Format("Error generating New Entry menu for plugin {0}",
                                                                      PluginManager.Current.Plugins.First().Info.DisplayName), ex);
                    // In the flat case any error drops the whole menu, and the method returns null
                    // rather than a partial list.
                    return null;
                }
            }
            else
            {
                // Each plugin has its own try. A plugin that fails is logged and left out, and the
                // other plugins still show.
                foreach (var plugin in PluginManager.Current.Plugins)
                {
                    try
                    {
                        var menu = new MenuViewModel(plugin.Info.DisplayName, plugin.Info.Icon, false);

                        // The ObservableCollection constructor copies the sequence at once, so
                        // article errors are caught by this plugin's try before the header is
                        // added.
                        menu.MenuItems = new ObservableCollection<MenuViewModel>(plugin.ObjectFactory.GetEntryArticles().Select(article =>
                        {
                            string displayName = string.Format("{0} - {1}", article.ID, article.DisplayName);

                            var parameter = new CreateEntryCommand.CreateCommandParameter
                            {
                                Plugin = plugin,
                                Article = article.ID
                            };
                            return new MenuViewModel(displayName, null, command, parameter);
                        }));

                        menuItems.Add(menu);

                    }
                    catch(Exception ex)
                    {
                        LoggingWrapper.Error(String.Format("Error generating New Entry menu for plugin {0}", plugin.Info.DisplayName), ex);
                    }
                }
            }
            return menuItems;
        }
            
        /// <summary>
        /// Mirrors GetEntries but reads submission articles and uses CreateSubmissionCommand. It
        /// has the same null, rollup and error behavior.
        /// </summary>
        public static IEnumerable<MenuViewModel> GetSubmissions(Window source, bool rollupSinglePlugin)
        {
            if (PluginManager.IsInitialized == false)
            {
                return null;
            }

            var command = new CreateSubmissionCommand(source);

            var menuItems = new List<MenuViewModel>();
            if (PluginManager.Current.Plugins.Count() == 1 & rollupSinglePlugin)
            {
                try
                {
                    menuItems.AddRange(PluginManager.Current.Plugins.First().ObjectFactory.GetSubmissionArticles().Select(article =>
                    {
                        string displayName = string.Format("{0} - {1}", article.ID, article.DisplayName);
                        var parameter = new CreateSubmissionCommand.CreateCommandParameter
                        {
                            Plugin = PluginManager.Current.Plugins.First(),
                            Article = article.ID
                        };
                        return new MenuViewModel(displayName, null, command, parameter);
                    }));
                }
                catch(Exception ex)
                {
                    LoggingWrapper.Error(String.Format("Error generating New Submissions menu for plugin {0}",
                                                                      PluginManager.Current.Plugins.First().Info.DisplayName), ex);
                    // A failure while building the flat submission list returns null, in the same
                    // way as the entry menu.
                    return null;
                }
            }
            else 
            {
                foreach (var plugin in PluginManager.Current.Plugins)
                {
                    try
                    {
                        var menu = new MenuViewModel(plugin.Info.DisplayName, plugin.Info.Icon, false);

                        menu.MenuItems = new ObservableCollection<MenuViewModel>(plugin.ObjectFactory.GetSubmissionArticles().Select(article =>
                        {
                            string displayName = string.Format("{0} - {1}", article.ID, article.DisplayName);

                            var parameter = new CreateSubmissionCommand.CreateCommandParameter
                            {
                                Plugin = plugin,
                                Article = article.ID
                            };
                            return new MenuViewModel(displayName, null, command, parameter);
                        }));

                        menuItems.Add(menu);
                    }
                    catch(Exception ex)
                    {
                        // Only this plugin's header is left out. The loop goes on with the rest.
                        LoggingWrapper.Error(String.Format("Error generating New Submission menu for plugin {0}", plugin.Info.DisplayName), ex);

                    }
                }
            }
            return menuItems;
        }


        /// <summary>
        /// Builds a leaf item that runs a command with its argument. It never counts as top level,
        /// and it has an empty child list.
        /// </summary>
        public MenuViewModel(string text, object icon, ICommand command, object arg)
        {
            DisplayName = text;
            Icon = icon;
            Command = command;
            CommandArgument = arg;

            MenuItems = new List<MenuViewModel>();

            IsTopLevel = false;
        }

        /// <summary>
        /// Builds a header item with no command. Children are assigned afterwards, as the grouped
        /// menu builders do.
        /// </summary>
        public MenuViewModel(string text, object icon, bool isTopLevel)
        {
            DisplayName = text;
            Icon = icon;

            MenuItems = new List<MenuViewModel>();

            IsTopLevel = isTopLevel;
        }

        /// <summary>
        /// The caller's children sequence is stored as given. It may be null or lazy.
        /// </summary>
        public MenuViewModel(string text, object icon, bool isTopLevel, IEnumerable<MenuViewModel> children)
        {
            DisplayName = text;
            Icon = icon;
            MenuItems = children;

            IsTopLevel = isTopLevel;
        }


        public bool IsTopLevel { get; set; }

        public string DisplayName { get; set; }
        public object Icon { get; set; }

        public IEnumerable<MenuViewModel> MenuItems { get; set; }

        public ICommand Command { get; set; }
        public object CommandArgument { get; set; }

        public ImageSource ImageSource
        {
            get
            {
                // Only a System.Drawing.Bitmap icon is converted. Other icon types, or no icon,
                // give null. After the first conversion the cached image is reused.
                if (_imageSource == null && Icon is System.Drawing.Bitmap)
                {
                    using (var stream = new MemoryStream())
                    {
                        var icon = Icon as Bitmap;
                        if (icon != null)
                        {
                            // The bitmap is encoded as PNG into memory because WPF cannot use a
                            // GDI+ Bitmap directly. Position is reset so that decoding starts at
                            // the first byte.
                            icon.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                            stream.Position = 0;

                            _imageSource = new BitmapImage();

                            _imageSource.BeginInit();
                            _imageSource.StreamSource = stream;
                            // OnLoad makes EndInit read the whole stream at once. This lets the
                            // using block dispose the stream without breaking the image.
                            _imageSource.CacheOption = BitmapCacheOption.OnLoad;
                            _imageSource.EndInit();
                        }
                    }
                }

                return _imageSource;
            }
        }
    }
}
