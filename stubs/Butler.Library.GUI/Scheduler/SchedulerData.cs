// Stand-in for the scheduler data classes used by RCEdit: scenarios of timed intervals on weekdays, kept in the project file.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler
{
    [Serializable]
    public class SchedulerScenario : INotifyPropertyChanged
    {
        private object reference;
        // The list the scenario is shown in; set by the configurator.
        [NonSerialized]
        internal IList<SchedulerScenario> Owner;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public SchedulerScenario()
        {
            Intervals = new List<SchedulerInterval>();
            Period = new SchedulerPeriod();
        }

        public string Category { get; set; }
        public List<SchedulerInterval> Intervals { get; set; }
        public SchedulerPeriod Period { get; set; }

        public object Reference
        {
            get { return reference; }
            set { reference = value; OnPropertyChanged("Reference"); }
        }

        // A weekday may be active in only one scenario of the same category and reference:
        // this scenario gives up the days another one in its list already has.
        public void WeekDaySetupValidation()
        {
            if (Owner == null || reference == null)
            {
                return;
            }
            bool changed = false;
            foreach (SchedulerScenario other in Owner)
            {
                if (other != this && Equals(other.Category, Category) && reference.Equals(other.Reference))
                {
                    foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        if (Period.GetDayStatus(day) && other.Period.GetDayStatus(day))
                        {
                            Period.SetDayStatus(day, false);
                            changed = true;
                        }
                    }
                }
            }
            if (changed)
            {
                OnPropertyChanged("Period");
            }
        }

        public override string ToString()
        {
            return Category + ": " + reference;
        }

        internal void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        internal static SchedulerScenario Create(string category, object reference)
        {
            SchedulerScenario s = new SchedulerScenario { Category = category, Reference = reference };
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                s.Period.SetDayStatus(day, true);
            }
            return s;
        }

        internal SchedulerScenario Copy()
        {
            ScenarioName name = reference as ScenarioName;
            SchedulerScenario s = new SchedulerScenario { Category = Category, Reference = name != null ? new ScenarioName { Name = name.Name } : reference };
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                s.Period.SetDayStatus(day, Period.GetDayStatus(day));
            }
            foreach (SchedulerInterval i in Intervals)
            {
                s.Intervals.Add(new SchedulerInterval { Start = i.Start, IgnoreValue = i.IgnoreValue, Value = i.Value });
            }
            return s;
        }
    }

    [Serializable]
    public class SchedulerInterval
    {
        public bool IgnoreValue { get; set; }
        public TimeSpan Start { get; set; }
        public object Value { get; set; }
    }

    [Serializable]
    public class SchedulerPeriod
    {
        public bool MondayActive { get; set; }
        public bool TuesdayActive { get; set; }
        public bool WednesdayActive { get; set; }
        public bool ThursdayActive { get; set; }
        public bool FridayActive { get; set; }
        public bool SaturdayActive { get; set; }
        public bool SundayActive { get; set; }

        public bool GetDayStatus(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday: return MondayActive;
                case DayOfWeek.Tuesday: return TuesdayActive;
                case DayOfWeek.Wednesday: return WednesdayActive;
                case DayOfWeek.Thursday: return ThursdayActive;
                case DayOfWeek.Friday: return FridayActive;
                case DayOfWeek.Saturday: return SaturdayActive;
                default: return SundayActive;
            }
        }

        internal void SetDayStatus(DayOfWeek day, bool active)
        {
            switch (day)
            {
                case DayOfWeek.Monday: MondayActive = active; break;
                case DayOfWeek.Tuesday: TuesdayActive = active; break;
                case DayOfWeek.Wednesday: WednesdayActive = active; break;
                case DayOfWeek.Thursday: ThursdayActive = active; break;
                case DayOfWeek.Friday: FridayActive = active; break;
                case DayOfWeek.Saturday: SaturdayActive = active; break;
                default: SundayActive = active; break;
            }
        }
    }

    public class SchedulerCategory
    {
        public SchedulerCategory(string name)
        {
            Name = name;
            TemplateNewScenario = SchedulerScenario.Create(name, null);
        }

        public string Name { get; private set; }
        // Value given to intervals added in this category.
        public object DefaultIntervalValue { get; set; }
        public SchedulerScenario TemplateNewScenario { get; set; }
    }

    [Serializable]
    public class ScenarioName
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class Temperature
    {
        public Temperature(float value)
        {
            Value = value;
        }

        public float Value { get; private set; }

        public override string ToString()
        {
            return Value.ToString("0.0") + " °C";
        }
    }

    [Serializable]
    public class HeatingMode
    {
        public HeatingMode(string name, float value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public float Value { get; private set; }
    }

    [Serializable]
    public class ColorSetup
    {
        public ColorSetup(string color, float value)
        {
            Color = color;
            Value = value;
        }

        public string Color { get; private set; }
        public float Value { get; private set; }
    }
}
