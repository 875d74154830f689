using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Configuration;
using Microsoft.Win32;
using System.Web.Script.Serialization;

namespace SharePoint.RenneVan
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cleared while a saved class is being reloaded on double-click, so the selection handlers
        /// ignore the cascade of SelectionChanged events raised by the WPF controls. Direct calls
        /// pass null sender and args and still run.
        /// </summary>
        private bool isHandlersEnabled = true;
        SPWeb _web = null;
        SPSite _site = null;

        List<ClassIngredients> classList = new List<ClassIngredients>();

        /// <summary>
        /// The output box starts empty because Generate, Save and Open all append to it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            textBlockCode.Text = string.Empty;
        }

        /// <summary>
        /// The open site collection and web are owned by this window and are disposed when it
        /// unloads.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_site != null)
                _site.Dispose();
            
            if (_web != null)
                _web.Dispose();
        }

        /// <summary>
        /// Fills the site box from the comma-separated "Sites" app setting when it is present.
        /// Otherwise it enumerates every site collection in every web application of the local
        /// farm, which needs the process to run on a farm server.
        /// </summary>
        private void sitesBox_Loaded(object sender, RoutedEventArgs e)
        {
            
            if (ConfigurationManager.AppSettings["Sites"] == null)
            {
                SPFarm farm = SPFarm.Local;
                SPWebService service = farm.Services.GetValue<SPWebService>("");

                foreach (SPWebApplication webApp in service.WebApplications)
                {
                    if (webApp.Sites.Count > 0)
                    {
                        foreach (SPSite site in webApp.Sites)
                        {
                            listBoxSites.Items.Add(site.Url);
                            site.Dispose();
                        }
                    }
                }
            }
            else
            {
                string AppConfig_Sites = ConfigurationManager.AppSettings["Sites"];
                // RemoveEmptyEntries drops the blanks left by doubled or trailing commas, so
                // "a,,b," yields two entries.
                string[] sites = AppConfig_Sites.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < sites.Length; i++)
                {
                    if (sites[i] != null)
                        listBoxSites.Items.Add(sites[i]);
                }
                listBoxSites.IsEnabled = true;
            }
        }

        /// <summary>
        /// Persists every known address plus the typed one back to App.config before opening, so
        /// the next start lists it without querying the farm. It is also called directly with null
        /// arguments from the double-click reload.
        /// </summary>
        private void OpenSitesBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is remembered or opened until an address is typed or selected.
            if (string.IsNullOrEmpty(listBoxSites.Text))
                return;

            List<string> sites = new List<string>();
            foreach (var item in listBoxSites.Items)
            {
                if (!string.IsNullOrEmpty(item.ToString()))
                    sites.Add(item.ToString());
            }

            // The typed text is only added when it is new and not empty, so the setting never
            // gains duplicates from repeated opens.
            if(!sites.Contains(listBoxSites.Text))
                if (!string.IsNullOrEmpty(listBoxSites.Text))
                    sites.Add(listBoxSites.Text);

            // Convert the list into one comma separated string
            string newSites = string.Join(",", sites);

            // ConfigurationManager access to App.config to save the changes
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            
            //Add the new value to the appsettings
            if (!config.AppSettings.Settings.AllKeys.Contains("Sites"))
                config.AppSettings.Settings.Add("Sites", newSites);
            else
            {
                config.AppSettings.Settings["Sites"].Value = newSites;
            }

            // Save the changes in configuration file and refresh section
            config.Save(ConfigurationSaveMode.Modified);
            // RefreshSection makes the next AppSettings read see the saved file rather than the
            // cached values.
            ConfigurationManager.RefreshSection("appSettings");


            // The previous site collection is disposed before being replaced; _web may still refer
            // to a web of it until the next web selection.
            if (_site != null)
                _site.Dispose();

            _site = new SPSite(listBoxSites.Text);
            listBoxWebs.Items.Clear();
            listBoxWebs.IsEnabled = true;
            if (_site != null)
            {
                // Each web yielded by AllWebs is disposed right after its URL is read. Only the
                // string is kept, and the web is reopened later through OpenWeb.
                foreach (SPWeb web in _site.AllWebs)
                {
                    listBoxWebs.Items.Add(web.ServerRelativeUrl);
                    web.Dispose();
                }
            }
        }

        private void listBoxWebs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Avoid this working every time we do a listbox change. This way we don't protect against fire from the Add Button, but protects when we preload the window to first selection (This prevents waiting an unnecessary time)
            if (!isHandlersEnabled && sender != null && e != null)
                return;
            
            // The web is disposed on every change, including a cleared selection, and is then
            // reopened from the selected server-relative URL.
            if (_web != null)
                _web.Dispose();

            if(listBoxWebs.SelectedValue != null)
                if (!string.IsNullOrEmpty(listBoxWebs.SelectedValue.ToString()))
                {
                    _web = _site.OpenWeb(listBoxWebs.SelectedValue.ToString());
                    listBoxLists.Items.Clear();
                    listBoxLists.IsEnabled = true;
                    if (_web != null)
                    {
                        foreach (SPList list in _web.Lists)
                        {
                            // The SPList objects themselves are stored as items. They stay usable
                            // only while _web is open, and the combo shows them through
                            // DisplayMemberPath="Title".
                            listBoxLists.Items.Add(list);
                        }
                    }
                }
        }

        private void listBoxLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Avoid this working every time we do a listbox change. This way we don't protect against fire from the Add Button, but protects when we preload the window to first selection (This prevents waiting an unnecessary time)
            if (!isHandlersEnabled && sender != null && e != null)
                return;

            listBoxContentTypes.Items.Clear();
            listBoxContentTypes.IsEnabled = true;
            var list = (SPList)listBoxLists.SelectedValue;
            if (list != null)
            {
                foreach (SPContentType ct in list.ContentTypes)
                {
                    // Each content type is wrapped so that the combo and the saved class can refer
                    // to it by Name.
                    listBoxContentTypes.Items.Add(new ContentType(ct));
                }
            }
        }
        private void listBoxContentTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Avoid this working every time we do a listbox change. This way we don't protect against fire from the Add Button, but protects when we preload the window to first selection (This prevents waiting an unnecessary time)
            if (!isHandlersEnabled && sender != null && e != null)
                return;

            listBoxFields.Items.Clear();
            listBoxFields.IsEnabled = true;
            if (listBoxContentTypes.SelectedValue != null)
            {
                var ctype = (ContentType)listBoxContentTypes.SelectedValue;
                textBoxContentTypeName.Text = ctype.Name;
                textBoxContentTypeName.IsEnabled = true;
                textBoxNamespaceName.IsEnabled = true;
                
                listBoxFields.DisplayMemberPath = "Combined_DisplayName";
                foreach (SPField fld in ctype.Fields)
                {
                    // Read-only fields, and fields that are both hidden and sealed, are never
                    // offered because they cannot be set through generated code.
                    if (fld.ReadOnlyField || (fld.Hidden && fld.Sealed))
                    {
                        continue;
                    }
                    listBoxFields.Items.Add(new SPField_Extended(fld));
                }
            }
        }
        /// <summary>
        /// Writes two files per selected class into a folder named after the current minute,
        /// relative to the working directory. For example, 14:05 on 3 March 2024 gives "2024.03.03
        /// - 14.05". Running twice in the same minute reuses that folder and overwrites files with
        /// the same name.
        /// </summary>
        private void Generate_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxNewClasses.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select the content types you wish to generate", "No content types were selected", MessageBoxButton.OK);
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                string nowName = DateTime.Now.ToString("yyyy.MM.dd - HH.mm");
                DirectoryInfo di = System.IO.Directory.CreateDirectory(nowName);
                textBlockCode.Text +=  string.Format("Created folder {0}: {1}\n", nowName, di.FullName);

                List<string> alreadyPrinted = new List<string>();
                bool isFirst = true;

                alreadyPrinted.Clear();
                foreach (ClassIngredients ci in listBoxNewClasses.SelectedItems)
                {
                    // isFirst is true only for the first selected class of each list class name.
                    // This lets buildClassCode emit the list-level code once per list.
                    isFirst = !alreadyPrinted.Contains(ci.listClassName);
                    if (isFirst)
                        alreadyPrinted.Add(ci.listClassName);
                    
                    // The cast throws if the check box is ever in its indeterminate (null) state.
                    sb.Append(ci.buildClassCode(classList, (bool)checkBoxIsReadOnly.IsChecked, isFirst));

                    // The file is named after the class name typed by the user, so two selected
                    // classes with the same name overwrite each other's file.
                    var filename = string.Format("{0}/{1}.cs", nowName, ci.contentTypeName);
                    System.IO.File.WriteAllText(filename, sb.ToString());
                    
                    textBlockCode.Text += string.Format("Generated file {0}\n", filename);
                    sb.Remove(0, sb.Length);

                    //Add other members into another file
                    sb.Append(ci.buildOtherMembers());
                    var filenameOtherMembers = string.Format("{0}/{1}.otherMembers.cs", nowName, ci.contentTypeName);
                    System.IO.File.WriteAllText(filenameOtherMembers, sb.ToString());
                    textBlockCode.Text += string.Format("Generated file {0}\n", filenameOtherMembers);
                    sb.Remove(0, sb.Length);
                }
                // sb is always emptied inside the loop, so this appends nothing.
                textBlockCode.Text += sb.ToString();
            }
        }

        /// <summary>
        /// Captures the current list, content type, names and field selection as a
        /// ClassIngredients. It then resets the pickers for the next class.
        /// </summary>
        private void buttonAddToList_Click(object sender, RoutedEventArgs e)
        {
            //New properties
            SPList list;
            List<SPField_Extended> selectedFields;
            string contentTypeName;
            string namespaceName;
            ContentType originalContentType;

            //Just store the list and the originalContentType
            list = (SPList)listBoxLists.SelectedValue;
            originalContentType = listBoxContentTypes.SelectedItem as ContentType;

            //Store contentTypeName and namespaceName
            contentTypeName = textBoxContentTypeName.Text;
            namespaceName = textBoxNamespaceName.Text;
            
            //Store selected fields            
            selectedFields = new List<SPField_Extended>();
            foreach (object field in listBoxFields.SelectedItems)
                selectedFields.Add(field as SPField_Extended);

            //If the new generation isn't unique, ask the user if he wants to overwrite and remove the old, otherwise stop it here.
            if (classList.Exists(c => c.contentTypeName == contentTypeName && c.namespaceName == namespaceName))
            {
                MessageBoxResult result = MessageBox.Show("A class with the same name and namespace already exists. You should use unique names! Do you want to overwrite existing one?", "Caution: About to overwrite existing content type!", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                    return;

                //Removes duplicates from the list
                classList.RemoveAll(delete => delete.contentTypeName == contentTypeName && delete.namespaceName == namespaceName);

                // Counting backward, so removing one entry shifts none that is still to be checked.
                for (int i = listBoxNewClasses.Items.Count - 1; i >= 0; i--) {
                    if(((ClassIngredients)listBoxNewClasses.Items[i]).Title == contentTypeName && ((ClassIngredients)listBoxNewClasses.Items[i]).namespaceName == namespaceName)
                    {
                        listBoxNewClasses.Items.RemoveAt(i);
                    }
                }
                MessageBox.Show("Duplicate removed.");
            }
            ClassIngredients ci = new ClassIngredients(list, selectedFields, contentTypeName, originalContentType, namespaceName);
            classList.Add(ci);
            listBoxNewClasses.Items.Add(ci);


            //Re-enable DoubleClick Handler
            listBoxNewClasses.MouseDoubleClick -= listBoxNewClasses_MouseDoubleClick;
            listBoxNewClasses.MouseDoubleClick += listBoxNewClasses_MouseDoubleClick;

            //Disable fields and clear Lists and Text
            listBoxLists.SelectedIndex = 0;
            listBoxFields.Items.Clear();
            listBoxFields.IsEnabled = false;
            listBoxContentTypes.Items.Clear();
            listBoxContentTypes.IsEnabled = false;
            textBoxContentTypeName.Text = string.Empty;
            textBoxContentTypeName.IsEnabled = false;
        }

        /// <summary>
        /// Reloads a saved class into the pickers by replaying the same cascade a user would click
        /// through: site, web, list, content type, then fields. The handlers are disabled so that
        /// setting each SelectedIndex or SelectedItem does not trigger extra loads. Each step is
        /// run once through a direct call with null arguments.
        /// </summary>
        private void listBoxNewClasses_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (((ListBox)sender).SelectedItems.Count > 0)
            {
                DisableAllHandlers();

                ClassIngredients ci = ((ListBox)sender).SelectedItems[0] as ClassIngredients;

                //Let's load the Site
                if (!listBoxSites.Items.Contains(ci.list.ParentWeb.Site.Url))
                    listBoxSites.Items.Add(ci.list.ParentWeb.Site.Url);
                // The site must be selected and its Text set before OpenSitesBtn_Click, which
                // opens whatever the Text holds.
                listBoxSites.SelectedIndex = listBoxSites.Items.IndexOf(ci.list.ParentWeb.Site.Url);
                listBoxSites.Text = ci.list.ParentWeb.Site.Url;
                listBoxSites.IsEnabled = true;

                OpenSitesBtn_Click(null, null); //No EventArgs


                //Let's load the Web
                if (!listBoxWebs.Items.Contains(ci.list.ParentWeb.ServerRelativeUrl))
                    listBoxWebs.Items.Add(ci.list.ParentWeb.ServerRelativeUrl);
                listBoxWebs.SelectedIndex = listBoxWebs.Items.IndexOf(ci.list.ParentWeb.ServerRelativeUrl);
                listBoxWebs.IsEnabled = true;
                listBoxWebs_SelectionChanged(null, null); //No EventArgs


                //Let's Select the List
                foreach (var itemList in listBoxLists.Items)
                {
                    var auxList = itemList as SPList;
                    // auxList is dereferenced without a null check, so every item must be an
                    // SPList.
                    if (auxList.ID == ci.list.ID)
                    {
                        listBoxLists.SelectedItem = itemList;
                        break;
                    }
                }
                listBoxLists.IsEnabled = true;
                listBoxLists_SelectionChanged(null, null); //No EventArgs

                //Select the ContentType
                foreach (var itemCT in listBoxContentTypes.Items)
                {
                    var auxCT = itemCT as ContentType;
                    // The content type is matched by name, not by ID.
                    if (auxCT.Name == ci.originalContentType.Name)
                    {
                        listBoxContentTypes.SelectedItem = itemCT;
                        break;
                    }
                }
                listBoxContentTypes.IsEnabled = true;
                listBoxContentTypes_SelectionChanged(null, null); //No EventArgs

                //Select the Fields
                foreach (object itemFSel in ci.selectedFields)
                {
                    SPField itemAuxF = null;
                    
                    // Entries may be either raw SPField or SPField_Extended, so both forms are
                    // accepted. Any other type leaves itemAuxF null and throws below.
                    if (itemFSel is SPField)
                        itemAuxF = (SPField)itemFSel;
                    else if (itemFSel is SPField_Extended)
                        itemAuxF = (itemFSel as SPField_Extended).field;

                    //Verifies each field on the double clicked item...
                    foreach (var itemF in listBoxFields.Items)
                    {
                        var auxF = ((SPField_Extended)itemF);
                        // Fields are matched by Title. The first listed field with that title is
                        // selected.
                        if (auxF.field.Title == itemAuxF.Title)
                        {
                            listBoxFields.SelectedItems.Add(auxF);
                            break;
                        }
                    }
                }
                listBoxFields.IsEnabled = true;


                //Edit the content Type and Namespace Name as well
                textBoxContentTypeName.Text = ci.contentTypeName;
                textBoxContentTypeName.IsEnabled = true;
                textBoxNamespaceName.Text = ci.namespaceName;
                textBoxNamespaceName.IsEnabled = true;

                // Handlers are re-enabled only when the reload completes. An exception earlier
                // leaves them disabled.
                EnableAllHandlers();
            }
        }

        private void RemoveCTBtn_Click(object sender, RoutedEventArgs e)
        {
            //1- Convert selected items to a list
            List< ClassIngredients> removable = new List<ClassIngredients>();
            
            //Copy the objects to an array
            foreach (var item in listBoxNewClasses.SelectedItems)
            {
                removable.Add(item as ClassIngredients);
            }

            //Remove each 
            foreach(var delete in removable)
            {
                listBoxNewClasses.Items.Remove(delete);
                // This removes every stored class with the same class name and namespace.
                classList.RemoveAll(d => d.contentTypeName == delete.contentTypeName && d.namespaceName == delete.namespaceName);
            }
            removable.Clear();
        }

        /// <summary>
        /// Serialises only the currently selected classes to JSON. If conversion fails, the error
        /// is shown and the file is left as it was.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Create SaveFileDialog 
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".silver";
            dlg.Filter = "RenneVan documents (.silver)|*.silver";

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // Get the selected file name and save text 
            if (result == true)
            {
                // Save document 
                string filename = dlg.FileName;
                var sb = new StringBuilder();

                // Convert all selected list
                var serializer = new JavaScriptSerializer();
                var stuffToJson = new List<JsonClassIngredients>();

                try
                {
                    foreach (ClassIngredients stuff in listBoxNewClasses.SelectedItems)
                    {
                        stuffToJson.Add(new JsonClassIngredients(stuff));
                    }
                    sb.Append(serializer.Serialize(stuffToJson));
                }
                catch (Exception ex)
                {
                    textBlockCode.Text += ex.ToString();
                    return;
                }

                File.WriteAllText(filename, sb.ToString());
                textBlockCode.Text += string.Format("Generated file {0}\n", filename);
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog  
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension  
            dlg.DefaultExt = ".silver";
            dlg.Filter = "RenneVan documents (.silver)|*.silver";


            // Display OpenFileDialog by calling ShowDialog method  
            Nullable<bool> result = dlg.ShowDialog();


            // Get the selected file name and load its classes  
            if (result == true)
            {
                // Open document  
                string filename = dlg.FileName;
                var json = File.ReadAllText(filename);

                var serializer = new JavaScriptSerializer();

                try
                {
                    // Unreadable JSON throws here, and a file containing "null" leaves the list
                    // null so the loop below throws; the outer catch reports both.
                    var stuffFromJson = serializer.Deserialize<List<JsonClassIngredients>>(json);
                    foreach (var stuff in stuffFromJson)
                    {
                        // A failing entry is reported and skipped, so the remaining entries still
                        // load.
                        try
                        {
                            var inner = stuff.getInner();
                            // The duplicate check uses Contains, so it depends on how
                            // ClassIngredients defines equality.
                            if (!listBoxNewClasses.Items.Contains(inner))
                            {
                                classList.Add(inner);
                                listBoxNewClasses.Items.Add(inner);
                                listBoxNewClasses.MouseDoubleClick -= listBoxNewClasses_MouseDoubleClick;
                                listBoxNewClasses.MouseDoubleClick += listBoxNewClasses_MouseDoubleClick;
                            }
                            else
                                MessageBox.Show("Class '" + inner.Title + "' already exists. Pls remove it before importing!");
                        }
                        catch (Exception ex)
                        {
                            textBlockCode.Text += ex.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    textBlockCode.Text += ex.ToString();
                }
            }
        }

        private void EnableAllHandlers() { isHandlersEnabled = true; }

        private void DisableAllHandlers() { isHandlersEnabled = false; }
    }
}
