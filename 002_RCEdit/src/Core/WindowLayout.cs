/*
 * Saves and restores XamDockManager layouts inside a user control as XML files in a Layout folder
 * under the workspace output path. Each dock manager gets its own file, named from a fixed prefix
 * and the manager's Name. Loading searches the logical tree and saving searches the visual tree,
 * both matching the exact type. Missing files are skipped on load, and on save existing files are
 * overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RCEdit.Core;
using RCEdit.Persistence;
using System.IO;
using System.Windows;

namespace RCEdit.Core
{
    public class WindowLayout
    {
        /// <summary>
        /// Example: a dock manager named mainDock maps to "RCEdit1mainDock.xml". Unnamed managers
        /// all map to "RCEdit1.xml" and so share one file.
        /// </summary>
        private const string FileLayoutPrefix = "RCEdit1";

        public static void LoadWindowLayout(System.Windows.Controls.UserControl window)
        {
            string LayoutDirectory = GetLayoutDirectory();

            if (window != null)
            {
                List<DependencyObject> lstDepObjs = new List<DependencyObject>();
                // The logical tree does not include elements created by control templates, so only
                // dock managers declared in the logical tree are restored.
                LogicalDownwardSearch<Infragistics.Windows.DockManager.XamDockManager>(window, lstDepObjs);
                
                foreach (DependencyObject obj in lstDepObjs)
                {
                    if (obj.GetType() == typeof(Infragistics.Windows.DockManager.XamDockManager))
                    {
                        Infragistics.Windows.DockManager.XamDockManager dockmanager = obj as Infragistics.Windows.DockManager.XamDockManager;
                        if (dockmanager != null)
                        {
                            string FileLayout = FileLayoutPrefix + dockmanager.Name + ".xml";
                            string FullPathFileLayout = Path.Combine(LayoutDirectory, FileLayout);

                            // When there is no saved file, the dock manager keeps its current
                            // layout.
                            if (File.Exists(FullPathFileLayout))
                            {
                                using (FileStream stream = new FileStream(FullPathFileLayout, FileMode.Open))
                                {
                                    dockmanager.LoadLayout(stream);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void SaveWindowLayout(System.Windows.Controls.UserControl window)
        {
            string LayoutDirectory = GetLayoutDirectory();

            // The layout path ends with a separator, so GetDirectoryName returns the Layout folder
            // itself. Example: "C:\out\Layout\" gives "C:\out\Layout", which CreateDirectory
            // creates along with any missing parents.
            if (!Directory.Exists(Path.GetDirectoryName(LayoutDirectory)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LayoutDirectory));
            }

            if (window != null)
            {
                // The visual tree is searched here, so only dock managers that have been realized
                // in the visual tree are saved.
                List<DependencyObject> lstDepObjs = VisualDownwardSearch<Infragistics.Windows.DockManager.XamDockManager>(window);
                
                foreach (DependencyObject obj in lstDepObjs)
                {
                    if (obj.GetType() == typeof(Infragistics.Windows.DockManager.XamDockManager))
                    {
                        Infragistics.Windows.DockManager.XamDockManager dockmanager = obj as Infragistics.Windows.DockManager.XamDockManager;
                        if (dockmanager != null)
                        {
                            string FileLayout = FileLayoutPrefix + dockmanager.Name + ".xml";
                            string FullPathFileLayout = Path.Combine(LayoutDirectory, FileLayout);

                            if (!string.IsNullOrEmpty(FullPathFileLayout))
                            {
                                // FileMode.Create truncates any earlier layout file before the new
                                // one is written.
                                using (FileStream stream = new FileStream(FullPathFileLayout, FileMode.Create))
                                {
                                    dockmanager.SaveLayout(stream);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static string GetLayoutDirectory()
        {
            string OutputPath = WorkspaceOptions.OutputPath;
            // The trailing backslash is what lets SaveWindowLayout create this folder through
            // GetDirectoryName.
            string LayoutDirectory = Path.Combine(OutputPath, @"Layout\");

            return LayoutDirectory;
        }

        /// <summary>
        /// Search for elements of a certain type in the visual tree.
        /// </summary>
        /// <typeparam name="T">The type of element to find.</typeparam>
        /// <param name="source">The parent element.</param>
        /// <returns>A List of elements of Type T, empty if none found.</returns>
        private static List<DependencyObject> VisualDownwardSearch<T>(DependencyObject source)
        {
            List<DependencyObject> lstDepObjs = new List<DependencyObject>();
            int ChildrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(source);

            for (int i = 0; i < ChildrenCount; i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(source, i);

                // An exact type match, so subclasses of T are not collected.
                if (child.GetType() == typeof(T))
                {
                    lstDepObjs.Add(child);
                }
                    
                // The search also recurses into matched elements, so nested dock managers are
                // found. The Contains check keeps each element only once.
                List<DependencyObject> lstDepObjsChildren = VisualDownwardSearch<T>(child);
                foreach(DependencyObject depObj in lstDepObjsChildren)
                {
                    if(!lstDepObjs.Contains(depObj))
                    {
                        lstDepObjs.Add(depObj);
                    }
                }
            }

            return lstDepObjs;
        }

        /// <summary>
        /// Search for elements of a certain type in the logical tree.
        /// </summary>
        /// <typeparam name="T">The type of element to find.</typeparam>
        /// <param name="source">The parent element.</param>
        /// <param name="lstDepObjs">The list the found elements are added to.</param>
        private static void LogicalDownwardSearch<T>(DependencyObject source, List<DependencyObject> lstDepObjs)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(source))
            {
                // LogicalTreeHelper.GetChildren can yield objects that are not DependencyObjects,
                // such as strings; these are neither collected nor searched further.
                if (child is DependencyObject)
                {
                    if (child.GetType() == typeof(T))
                    {
                        lstDepObjs.Add(child as DependencyObject);
                    }

                    LogicalDownwardSearch<T>(child as DependencyObject, lstDepObjs);
                }
            }
        }
    }
}
