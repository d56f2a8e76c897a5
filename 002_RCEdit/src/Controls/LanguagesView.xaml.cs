/*
 * Shows the active project's languages in the langConfig configurator and raises LanguagesUpdated
 * when an item is edited or when items are added to or removed from the list. On load it binds to
 * the active project's collection and subscribes to project-load events. Each later ProjectLoaded
 * rebinds to the new project's list, seeding a default language when that list is empty, and moves
 * the CollectionChanged subscription with it. Added languages get the next index and a
 * BeforePropertyChanged hook into the active project; removed languages are unhooked. Unload drops
 * both subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Butler.CustomLocalization.GUI;
using Butler.Library.CustomLocalization;

using RCEdit.Core;
using RCEdit.Persistence;

namespace RCEdit.Controls
{
    /// <summary>
    /// Interaction logic for LanguagesView.xaml
    /// </summary>
    public partial class LanguagesView : UserControl
    {
        /// <summary>
        /// Always raised with null event args, so handlers learn only that something changed.
        /// </summary>
        public event EventHandler LanguagesUpdated;

        #region Constructor

        public LanguagesView()
        {
            InitializeComponent();
            langConfig.ItemUpdated += new EventHandler<LanguageUpdatedEventArgs>(langConfig_ItemUpdated);
        }

        #endregion

        #region Project Events

        void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            ObservableCollection<Language> languages = new ObservableCollection<Language>();
            // With no project or no language list, the view is given a fresh empty collection that
            // belongs to no project.
            if ((e.Project == null) || (null == e.Project.Languages))
            {
                //Do nothing
            }
            else if (0 == e.Project.Languages.Count)
            {
                languages = e.Project.Languages;
                // The default language is added before the collection handler is attached below,
                // so it gets no new index and no BeforePropertyChanged hook from this view.
                languages.Add(WorkspaceOptions.Instance.GetDefaultLanguage());
            }
            else
            {
                languages = e.Project.Languages;
            }

            // The collection handler moves from the shown collection to the new one.
            langConfig.Languages.CollectionChanged -= new NotifyCollectionChangedEventHandler(Languages_CollectionChanged);
            langConfig.Languages = languages;
            languages.CollectionChanged += new NotifyCollectionChangedEventHandler(Languages_CollectionChanged);
        }

        void langConfig_ItemUpdated(object sender, LanguageUpdatedEventArgs e)
        {
            OnLanguagesUpdated();
        }

        void Languages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (((ObservableCollection<Language>)sender).Count > 0)
                    {
                        // Max runs over every item, including the ones just added. Example:
                        // existing indexes 1 and 2 plus a new item at 0 give max 2, so the new
                        // item gets 3.
                        int count = ((ObservableCollection<Language>)sender).Select(langs => langs.Index).Max();
                        foreach (object item in e.NewItems)
                        {
                            Language lang = (Language)item;
                            // The hook binds to whichever project is active when the item is
                            // added.
                            lang.BeforePropertyChanged += new Language.BeforePropertyChangedEventHandler(Project.ActiveProject.Language_BeforePropertyChanged);
                            count += 1;
                            lang.Index = count;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        Language lang = (Language)item;
                        // Delegates compare by target and method, so this removes only a hook
                        // bound to the project that is active now.
                        lang.BeforePropertyChanged -= new Language.BeforePropertyChangedEventHandler(Project.ActiveProject.Language_BeforePropertyChanged);
                    }
                    break;
            }

            // Raised for every action, including Replace, Move and Reset, which get no special
            // handling above.
            OnLanguagesUpdated();

        }

        private void OnLanguagesUpdated()
        {
            if (null != LanguagesUpdated)
                LanguagesUpdated(this, null);
        }

        #endregion

        #region Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds to whichever project is active at load time; a later ProjectLoaded event
            // rebinds the configurator and this CollectionChanged subscription.
            langConfig.Languages = Project.ActiveProject.Languages;
            ProjectLoad.ProjectLoaded += new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            Project.ActiveProject.Languages.CollectionChanged += new NotifyCollectionChangedEventHandler(Languages_CollectionChanged);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ProjectLoad.ProjectLoaded -= new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            // Unsubscribes from whatever collection the configurator shows at unload, which may
            // come from a later ProjectLoaded.
            langConfig.Languages.CollectionChanged -= new NotifyCollectionChangedEventHandler(Languages_CollectionChanged);
        }

        #endregion
    }
}
