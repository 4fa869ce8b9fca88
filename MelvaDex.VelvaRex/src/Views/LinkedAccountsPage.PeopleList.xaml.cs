/*
 * Shows the profiles kept in Application.DB.LinkedProfiles as a list and writes the user's edits
 * back to that store. The constructor wires the list's row margins, swipe removal and delayed
 * refresh, and reapplies values when the binding context changes. OnNavigatedTo restarts the list
 * and installs a row template whose refresh switch and relationship picker update the matching
 * stored profile and save it. Profiles are matched by Name together with IsExisting. Removals and
 * relationship changes call Application.UpdateLinkedProfileList only after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DialAFlightApp.Application.Interfaces;
using DialAFlightApp.Application.Utilities;
using Prism.AppModel;
using Prism.Navigation;
using MelvaDex.VelvaRex.Abstractions;
using MelvaDex.VelvaRex.Configuration;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.ViewModels;
using MelvaDex.VelvaRex.ViewModels.Base;
using MelvaDex.VelvaRex.Views.Templates;
using MelvaDex.VelvaRex.Services.Error;
using MelvaDex.YetaWCF.CommonCode.BackendCloud.SimpleApp;
using Prism;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MelvaDex.VelvaRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkedAccountsPage : BasePage
    {
        /// <summary>
        /// Being static, one dictionary keyed by string is shared by every instance of this page.
        /// </summary>
        static Dictionary<string, SettingsPropertyAttribute> ViewMetadataCache { get; set; } = new Dictionary<string, SettingsPropertyAttribute>();
        public LinkedAccountsPage()
        {
            InitializeComponent();
            FormView = Form;
            ListData.DataAccessCallback = GetPeople;
            // When the page's binding context changes, values are recomputed from the new context
            // and set on each entry of cells.
            BindingContextChanged += (sender, e) =>
            {
                BindableObject bindable = sender as BindableObject;
                // A sender that is not a BindableObject leaves the cells untouched.
                if (bindable == null)
                    return;
                // Collects, in props order, the value each non-null Item3 reads from the new
                // context; entries with a null Item3 are skipped, so this array can be shorter
                // than props.
                Object[] parentValues = (from property in props
                                         let parent = property.Item3
                                         where parent != null
                                         select parent.GetValue(bindable.BindingContext)).ToArray();
                for (int index = 0; index < generated.Length; index++)
                {
                    // For each entry of this group, a non-null Item3 reads from the context with
                    // parentValues as extra arguments, while a null Item3 contributes the binding
                    // context itself.
                    object[] sources = (from source in generated[index]
                                        let parent = source.Item3
                                        select parent != null ? parent.GetValue(bindable.BindingContext, parentValues)
                                                              : bindable.BindingContext).ToArray();
                    // The first tuple's Item2 turns all sources into one value for the cell at the
                    // same index, so cells needs at least as many entries as generated.
                    object value = generated[index][0].Item2.GetValue(sources);
                    cells[index].SetValue(property, value);
                }
            };
            ListData.LineHolderInitializer = (viewHolder =>
            {
                Person model = (Person)viewHolder.BoundView.BindingContext;
                // Every row gets the same spacing: extra-large on the left and right, very small
                // above and tiny below.
                viewHolder.BoundView.Margin = new Thickness(Constant.Size.ExtraLarge, Constant.Size.VerySmall, Constant.Size.ExtraLarge, Constant.Size.Tiny);
            });
            ListData.LineRemoving = (async (bl, viewHolder) =>
            {
                Person model = (Person)viewHolder.BoundView.BindingContext;
                // RemoveAll drops every profile sharing the row's Name and IsExisting, not just
                // one; when none match, nothing is saved and the list is not reloaded.
                if (Application.DB.LinkedProfiles.RemoveAll(x => x.Name == model.Name && x.IsExisting == model.IsExisting) > 0)
                {
                    if (Application.DB.Save())
                    {
                        Application.UpdateLinkedProfileList();
                        // Reloading after the shared profile list is updated makes the removed row
                        // disappear.
                        ListData.RestartData();
                    }
                    else
                    {
                        // On a failed save the user sees the write-failure message, and the list
                        // still reloads.
                        await Page.DisplayAlert(ResourceLoader.GetString("ResID_Account_Linked_Title"), Constant.Server.ErrorMessages.DBWriteFailed, ResourceLoader.GetString("ResID_Account_Linked_Okay"));
                        ListData.RestartData();
                    }
                }
            });
            Navigation.ListData = ListData;
            Navigation.ListData.BoundViewRefresh = (async () =>
            {
                // Refresh requests from the list wait two seconds before DoRefresh runs.
                await Task.Delay(TimeSpan.FromSeconds(2));
                DoRefresh();
            });
        }
        protected override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Each visit restarts the data and refreshes, and the row template is replaced on
            // every navigation to the page.
            ListData.RestartData();
            DoRefresh();
            ListData.BindingContext = this;
            ListData.LineViewTemplate = new DataTemplate(() =>
            {
                LinkedAccountTemplate linkedItem = new LinkedAccountTemplate();
                linkedItem.BindingContext.IsAutoSizingRequired = true;
                // Declared inside the template factory, so each created row has its own flag, used
                // only by that row's switch handler.
                bool revertingSwitch = false;
                linkedItem.BindingContext.RequireRefreshSwitch.CheckedChanged += async (s, e) =>
                {
                    Switch switchRefresh = s as Switch;
                    Person person = switchRefresh.BindingContext as Person;
                    if (person.IsExisting)
                    {
                        // A profile with IsExisting set cannot change its refresh flag, so the
                        // switch is flipped back; the CheckedChanged raised by that flip is
                        // ignored, leaving the switch in its first state.
                        if (revertingSwitch)
                            return;
                        revertingSwitch = true;
                        switchRefresh.IsToggled = !switchRefresh.IsToggled;
                        revertingSwitch = false;
                        return;
                    }
                    if (!person.IsExisting)
                    {
                        // Uses the same Name plus IsExisting key as removal.
                        int index = Application.DB.LinkedProfiles.FindIndex(x => x.Name == person.Name && x.IsExisting == person.IsExisting);

                        // Saving only when the stored flag differs avoids a write when the event
                        // merely repeats the stored value.
                        if (Application.DB.LinkedProfiles[index].RequireRefresh != switchRefresh.IsToggled)
                        {
                            Application.DB.LinkedProfiles[index].RequireRefresh = switchRefresh.IsToggled;
                            Application.DB.Save();
                        }
                    }
                };
                linkedItem.BindingContext.RelationShipSelectionChangedToHandle = async (picker, f) =>
                {
                    var linkedAccountTemplate = (LinkedAccountTemplate.BindingClass)picker.Parent.Parent.BindingContext;
                    LinkedAccountTemplate.BindingClass.RelationshipSelectionTemplate selection = (LinkedAccountTemplate.BindingClass.RelationshipSelectionTemplate)picker.SelectedItem;
                    // A row whose chosen relationship is Self is shown as not enabled.
                    linkedAccountTemplate.LooksLikeIsEnabled = selection.Value != SharedConstant.Relationship.Self;

                    
                    // The update runs only if a stored profile still has the row's current
                    // Relationship; then the first profile with the same Name and IsExisting takes
                    // the picked value.
                    if (Application.DB.LinkedProfiles.Any(x => x.Name == linkedAccountTemplate.Name && x.IsExisting == linkedAccountTemplate.IsExisting && x.Relationship == linkedAccountTemplate.Relationship))
                    {
                        Application.DB.LinkedProfiles.First(x => x.Name == linkedAccountTemplate.Name && x.IsExisting == linkedAccountTemplate.IsExisting).Relationship = selection.Value;

                        if (Application.DB.Save())
                        {
                            // A failed save leaves the new relationship in memory only, and the
                            // shared list is not updated.
                            Application.UpdateLinkedProfileList();
                        }
                    }
                };
                return linkedItem;
            });
        }
        /// <summary>
        /// Adds nothing beyond the base navigation handling.
        /// </summary>
        protected override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
    }
}
