using System;
using System.Collections.Generic;
using Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler;
using System.Collections.ObjectModel;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RCEdit.Core
{
    /// <summary>
    /// Class to hold the scheduled actions.
    /// Used by BUTLER to store scenarios and the XML representation for RCEdit.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "Will contain more classes later.")]
    [Serializable]
    public class SchedulerData
    {
        /// <summary>
        /// Represents all available scenarios.
        /// </summary>
        private ObservableCollection<SchedulerScenario> scenarios;
        /// <summary>
        /// Property to get and set the scenarios.
        /// </summary>
        public ObservableCollection<SchedulerScenario> Scenarios { get { return scenarios; } set { scenarios = value; } }

        public static string CATEGORY_CHANNEL = SchedulerDataCategory.Channel.ToString();

        /// <summary>
        /// Constructor to create the data structure. Creates all collections to be filled.
        /// </summary>
        public SchedulerData()
        {
            // The Scenarios setter does not subscribe to the new collection, so InitForProcessing
            // must run after any replacement of the collection.
            scenarios = new ObservableCollection<SchedulerScenario>();
            Scenarios.CollectionChanged += new NotifyCollectionChangedEventHandler(Scenarios_CollectionChanged);
        }

        /// <summary>
        /// Is called after the object was set up by the Butler object factory.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Data inconsistency is not acceptable.")]
        public void InitForProcessing()
        {
            // The factory can leave the collection null, so an empty one is created before
            // handlers are attached.
            if (null == Scenarios)
            {
                Scenarios = new ObservableCollection<SchedulerScenario>();
            }
            // The handler is attached to whichever collection is current now, because the setter
            // does not subscribe to it.
            Scenarios.CollectionChanged += new NotifyCollectionChangedEventHandler(Scenarios_CollectionChanged);
            // Scenarios already in the collection raise no Add event, so they are wired up here.
            ScenariosChangedSetup(Scenarios);
        }

        /// <summary>
        /// Setup event handling for scenarios.
        /// </summary>
        /// <param name="list">List of scenarios to process. Parameter can be null or empty.</param>
        private void ScenariosChangedSetup(IList list)
        {
            if (null != list)
            {
                // Every entry must be a SchedulerScenario; any other element type throws an
                // InvalidCastException.
                foreach (SchedulerScenario s in list)
                {
                    // Only channel scenarios are tracked. Other categories get no handlers, so
                    // their interval values are never cleared by reference or value changes.
                    if (SchedulerDataCategory.Channel.ToString().Equals(s.Category))
                    {
                        // Removing before adding keeps exactly one subscription when the same
                        // scenario is set up repeatedly, for example once on Add and again in
                        // InitForProcessing.
                        s.PropertyChanged -= scenario_PropertyChanged;
                        s.PropertyChanged += scenario_PropertyChanged;
                        Channel c = s.Reference as Channel;
                        if (null != c)
                        {
                            c.PropertyChanged -= channel_PropertyChanged;
                            c.PropertyChanged += channel_PropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback for change of property in channels.
        /// </summary>
        /// <param name="sender">Channel instance that fires the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Channel)
            {
                // Only a change of the channel's Value clears interval values. Other channel
                // property changes leave them as they are.
                if ("Value".Equals(e.PropertyName))
                {
                    // Several scenarios may reference the same channel, and all of them are
                    // cleared.
                    foreach (SchedulerScenario s in Scenarios)
                    {
                        if (s.Reference == sender)
                        {
                            CleanupScenarioIntervalValues(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback for change of the collection of scenarios.
        /// </summary>
        /// <param name="sender">Collection instance that fires the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void Scenarios_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                // Only additions are wired up. Remove, replace and reset actions are ignored.
                case NotifyCollectionChangedAction.Add:
                    ScenariosChangedSetup(e.NewItems);
                    // Depends on Project.ActiveProject being set whenever a scenario is added
                    // while heating modes are displayed.
                    if (SchedulerDefaultSetup.DisplayHeatingModes)
                    {
                        Project.ActiveProject.SyncHeatingModes();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Method to handle property changed events in scenario.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("Reference".Equals(e.PropertyName))
            {
                SchedulerScenario scenario = sender as SchedulerScenario;
                if (null != scenario)
                {
                    if (SchedulerDataCategory.Channel.ToString().Equals(scenario.Category))
                    {
                        Channel c = scenario.Reference as Channel;
                        if (null != c)
                        {
                            // The previous channel keeps this handler. Its events no longer reach
                            // this scenario, because channel_PropertyChanged matches on the
                            // current Reference.
                            c.PropertyChanged -= channel_PropertyChanged;
                            c.PropertyChanged += channel_PropertyChanged;
                        }
                        // Interval values that belonged to the old reference are dropped.
                        CleanupScenarioIntervalValues(scenario);
                    }
                    // Validation runs for every category, not only for channel scenarios.
                    scenario.WeekDaySetupValidation();
                }
            }
        }

        /// <summary>
        /// Cleanup values in scenario intervals for when the scenario reference has changed.
        /// </summary>
        /// <param name="s">Scenario to cleanup. Can be null</param>
        private void CleanupScenarioIntervalValues(SchedulerScenario s)
        {
            if (null != s)
            {
                foreach (SchedulerInterval i in s.Intervals)
                {
                    // The intervals themselves are kept; only their values are reset.
                    i.Value = null;
                }
            }
        }

        /// <summary>
        /// Query scenarios by key.
        /// </summary>
        /// <param name="category">Category to search for scenarios. Scenario have to be used.</param>
        /// <returns>List of scenarios to query. Can be emtpy list.</returns>
        public ObservableCollection<SchedulerScenario> GetScenarios(SchedulerDataCategory category)
        {
            // A new collection is built on every call, so adding to or removing from it leaves
            // Scenarios unchanged.
            ObservableCollection<SchedulerScenario> result = new ObservableCollection<SchedulerScenario>();
            foreach (SchedulerScenario s in scenarios)
            {
                // A scenario whose Category is null throws here.
                if (s.Category.Equals(category.ToString()))
                {
                    SchedulerPeriod period = s.Period;
                    // A scenario with all seven weekday flags false is left out, even when its
                    // category matches.
                    if (period.MondayActive || period.TuesdayActive || period.WednesdayActive || period.ThursdayActive || period.FridayActive || period.SaturdayActive || period.SundayActive)
                    {
                        result.Add(s);
                    }
                }
            }
            return result;
        }

    }
}
