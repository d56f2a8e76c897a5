// Stand-in for the scheduler editor registry used by RCEdit: classes marked [EditorType] edit interval values of a type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler;

namespace Butler.Library.Processors.GUI.Scheduler_GUI
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EditorTypeAttribute : Attribute
    {
        public EditorTypeAttribute(Type editedType)
        {
            EditedType = editedType;
        }

        public Type EditedType { get; private set; }
    }

    // An editor that changes its value in place reports it here; one that replaces the value sets its DataContext.
    public interface ICustomEditor
    {
        event EventHandler ContentValueChanged;
    }

    public static class EditorManager
    {
        private static readonly Dictionary<Type, Type> editors = new Dictionary<Type, Type>();

        public static void RegisterAssembly(Assembly assembly)
        {
            foreach (Type t in assembly.GetTypes())
            {
                foreach (EditorTypeAttribute a in t.GetCustomAttributes(typeof(EditorTypeAttribute), false))
                {
                    editors[a.EditedType] = t;
                }
            }
        }

        // The edited type of that name, or null.
        internal static Type FindEditedType(string name)
        {
            return editors.Keys.FirstOrDefault(t => t.Name == name);
        }

        // The editor for the type or its nearest base type, or null.
        internal static Type GetEditor(Type valueType)
        {
            for (Type t = valueType; t != null; t = t.BaseType)
            {
                Type editor;
                if (editors.TryGetValue(t, out editor))
                {
                    return editor;
                }
            }
            return null;
        }
    }

    [EditorType(typeof(Temperature))]
    public class TemperatureEditor : TextBox
    {
        public TemperatureEditor()
        {
            DataContextChanged += delegate
            {
                Temperature t = DataContext as Temperature;
                Text = t != null ? t.Value.ToString(CultureInfo.CurrentCulture) : "";
            };
            LostFocus += delegate
            {
                float v;
                Temperature t = DataContext as Temperature;
                if (float.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v) && (t == null || t.Value != v))
                {
                    DataContext = new Temperature(v);
                }
            };
        }
    }
}
