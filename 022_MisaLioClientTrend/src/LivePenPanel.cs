#region Using directives

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using MisaLio.Common.Dto.History;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Client.Data.LiveDataSoapWebService;
using System.ComponentModel;
using System.ServiceModel;

#endregion

namespace MisaLio.Client.Trend
{
    /// <summary>
    /// Panel for editing properties of a Live Graph Pen
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class LivePenPanel : UserControl, IPenEditor
    {
        /// <summary>
        /// A delegate for notifying handler when data source definitions have been acquired.
        /// </summary>
        /// <param name="sender">Caller of this event handler.</param>
        /// <param name="ea">Arguments that encapsulate the data source definition results.</param>
        public delegate void GotDefinitionsHandler (LivePenPanel sender, GotDefinitionsEventArgs ea);

        /// <summary>
        /// An event for notification when data source definitions have been acquired.
        /// </summary>
        public event GotDefinitionsHandler GotDefinitions;


        /// <summary>
        /// End-point name of Live Data web service as appears in application configuration file XML.
        /// </summary>
        private const string liveDataWebService = "liveDataWebService";

        /// <summary>
        /// Default number of seconds to attempt to connect before considering it failed.
        /// </summary>
        private const int connectTimeoutSeconds = 30;

        /// <summary>
        /// Reference to the live data web service.
        /// </summary>
        private ServiceSoapClient client;

        /// <summary>
        /// Constructor
        /// </summary>
        public LivePenPanel ()
        {
            InitializeComponent ();
            Loaded += new RoutedEventHandler(LivePenPanel_Loaded);
            GotDefinitions += new GotDefinitionsHandler(this.LivePenPanel_GotDefinitions);
        }

        /// <summary>
        /// Create the live data web service client, unless there is no root visual
        /// or the panel runs in the designer.
        /// </summary>
        private void LivePenPanel_Loaded ()
        {
            if (Application.Current.RootVisual == null)
            {
                this.client = null;
                return;
            }

            if (DesignerProperties.GetIsInDesignMode(Application.Current.RootVisual))
            {
                this.client = null;
            }
            else
            {
                if (this.client == null)
                {
                    try
                    {
                        this.client = new ServiceSoapClient(liveDataWebService);
                        this.client.InnerChannel.OperationTimeout = new TimeSpan(0, 0, connectTimeoutSeconds);
                        this.client.GetDataSourceDefinitionsCompleted += this.client_GetDataSourceDefinitionsCompleted;
                    }
                    catch (Exception ex)
                    {
                        LoadingMessage.Text = Strings.strCannotConnectToLiveDataWebSite + ex.Message;
                    }
                }
            }
        }

        /// <summary>
        /// On each load, hide the content and (re)request the definitions.
        /// </summary>
        private void LivePenPanel_Loaded (object sender, RoutedEventArgs e)
        {
            ContentPanel.Visibility = Visibility.Collapsed;
            LivePenPanel_Loaded ();
            if (null != client)
            {
                try
                {
                    client.GetDataSourceDefinitionsAsync();
                }
                catch (Exception ex)
                {
                    LoadingMessage.Text = Strings.strCannotServicesAtSite + ex.Message;
                }
            }
        }

        /// <summary>
        /// Handle completion of web service request for data source definitions.
        /// </summary>
        /// <param name="sender">Object sending this message.</param>
        /// <param name="ea">Parameters truncated from web service http response.</param>
        private void LivePenPanel_GotDefinitions (LivePenPanel sender, GotDefinitionsEventArgs ea)
        {
            // Only continue to load into combo box if we got a valid result of 0.  Otherwise, handle
            // the condition and return.
            if (LiveDataMuxResponseStatus.Ok == ea.Status)
            {
                DataSourceDefinitionList dataSourceDefinitions = new DataSourceDefinitionList();
                
                if (null != ea.DataBytes)
                {
                    try
                    {
                        dataSourceDefinitions.Deserialize(ea.DataBytes);
                    }
                    catch (Exception ex)
                    {
                        LoadingMessage.Text = Strings.strCannotDeserializeDataSourceDefinitions +  Strings.strColon + ex.Message;
                        return;
                    }

                    if (! string.IsNullOrEmpty(ea.Message))
                    {
                        LoadingMessage.Text = ea.Message;
                    }
                    else
                    {
                        LoadingMessage.Visibility = Visibility.Collapsed;
                    }
                    ContentPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    LoadingMessage.Text = Strings.strRequestReturnedNoData;
                }

                // Add data source definitions to the combo box.
                ComboDataSource.Items.Clear();
                foreach (DataSourceDefinition definition in dataSourceDefinitions)
                {
                    ComboDataSource.Items.Add(definition);
                }
                LivePen currentPen = base.DataContext as LivePen;
                if (currentPen != null)
                {
                    SelectDefinition (currentPen);
                }
            }
            else
            {
                // Something else went wrong.  Display the message
                if (! string.IsNullOrEmpty(ea.Message))
                {
                    LoadingMessage.Text = ea.Message;
                }
                else
                {
                    LoadingMessage.Text = Strings.strCannotGetDataSourceDefinitions + Strings.strColon
                                        + ea.Status;
                }
            }
        }


        /// <summary>
        /// When the asynchronous response has returned, set a variable and call into the associated thread
        /// to finish the operation of handling the data.
        /// </summary>
        /// <param name="sender">Object sending this message.</param>
        /// <param name="ea">Parameters truncated from web service http response.</param>
        private void client_GetDataSourceDefinitionsCompleted (
                                                  object sender,
                                                  GetDataSourceDefinitionsCompletedEventArgs ea)
        {
            // Default error messages
            string eaMessage           = null;
            LiveDataMuxResponseStatus eaStatus = LiveDataMuxResponseStatus.Ok;
            byte[] dataSourceDefinitionsBytes = null;

            // Only continue with getting the template definitions if we got a valid result of 0.
            // Otherwise, send the message and status.
            if (null == ea || null != ea.Error)
            {
                eaMessage = (null == ea.Error) ? Strings.strNoMessageReturned : ea.Error.Message;
                eaStatus = LiveDataMuxResponseStatus.TransportFailure;
            }
            else if ((eaStatus = (LiveDataMuxResponseStatus)ea.Result) == LiveDataMuxResponseStatus.Ok)
            {
                dataSourceDefinitionsBytes = ea.dataSourceDefinitionBytes;
            }
            else
            {
                eaMessage = string.Format(
                    Strings.strCannotGetDataSourceDefinitions,
                    LocalizedStrings.LiveDataMuxStatusToString(eaStatus));
            }

            // Make sure we are on the right thread.
            Dispatcher.BeginInvoke(this.GotDefinitions, this,
                new GotDefinitionsEventArgs(eaStatus, eaMessage, dataSourceDefinitionsBytes));
        }

        /// <summary>
        /// Get associated template definitions when user selects a different data source.
        /// </summary>
        private void ComboDataSource_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            ItemCollection templateNameCollection = ComboTemplateName.Items;
            templateNameCollection.Clear();
            TemplateString.Text = string.Empty;
            ParseTemplateString(null, null);

            if (e.AddedItems.Count <= 0)
                return;

            // Take the template definitions of the selected data source.
            DataSourceDefinition dataSourceDefinition = e.AddedItems[0] as DataSourceDefinition;
            if (dataSourceDefinition == null)
                return;

            // Add template definitions to the template name combo box.
            foreach (TemplateDefinition templateDefinition in dataSourceDefinition.TemplateDefinitions)
            {
                ComboTemplateName.Items.Add(templateDefinition);
            }
        }

        /// <summary>
        /// Get and display parameters for a template name.
        /// </summary>
        private void ComboTemplateName_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                TemplateDefinition templateDefinitionName = e.AddedItems[0] as TemplateDefinition;
                if (templateDefinitionName != null)
                {
                    TemplateString.Text = templateDefinitionName.ReadPath;
                    ParseTemplateString(base.DataContext as LivePen, templateDefinitionName.ReadPath);
                }
                else
                {
                    TemplateString.Text = string.Empty;
                    ParseTemplateString(null, null);
                }
            }
        }

        /// <summary>
        /// Select the right definition for this pen based on a data source and template name.
        /// </summary>
        /// <param name="pen">The pen to update.</param>
        public void SelectDefinition (LivePen pen)
        {
            ComboDataSource.SelectedItem = null;
            ComboTemplateName.SelectedItem = null;
            if (pen.DataSource != null)
            {
                // Set the data source combo box to the same as the pen's, and
                // select the template definition that matches the pen's
                // template name.
                foreach (DataSourceDefinition defn in ComboDataSource.Items)
                {
                    if (pen.DataSource.Equals(defn.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        ComboDataSource.SelectedItem = defn;
                        foreach (TemplateDefinition templ in defn.TemplateDefinitions)
                        {
                            if (pen.TemplateName.Equals(templ.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                ComboTemplateName.SelectedItem = templ;
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Show a copy of the pen for editing.
        /// </summary>
        /// <param name="pen">The pen to edit</param>
        /// <returns>The copy being edited, or null</returns>
        public Pen SetDataContext (Pen pen)
        {
            if (pen == null)
            {
                base.DataContext = null;
                this.Visibility = Visibility.Collapsed;
                return null;
            }

            LivePen livePen = pen as LivePen;

            // Work on a copy of the pen and return the copy as this descriptor.
            LivePen penDescriptor = new LivePen (livePen);

            SelectMessage.Text = string.Empty;
            base.DataContext = penDescriptor;
            Description.Text = livePen.Description;
            this.Visibility = Visibility.Visible;
            TemplateString.Text = string.Empty;
            ParseTemplateString(null, null);
            ScaleFactor.Text = livePen.ScaleFactor.ToString("0.000000");

            // Now using the data source and template name, set up the association.
            SelectDefinition (livePen);
            return penDescriptor;
        }

        /// <summary>
        /// Parse the selected template to generate discrete template parameter fields.
        /// </summary>
        private void ParseTemplateString (LivePen pen, string templateString)
        {
            UIElementCollection children = TemplateParameters.Children;
            children.Clear();

            if (pen == null || string.IsNullOrEmpty(templateString))
                return;

            // Find the template parameter names.
            Regex templateRegex =
                new Regex(@"\{0:(.*?)\}", RegexOptions.CultureInvariant);
            MatchCollection templateMatches = templateRegex.Matches (templateString);

            // Get the capture cuttings like "{0:Name}" (without the {0: and }).
            List<string> captureCut = new List<string>();
            for (int i = 0; i < templateMatches.Count; i++)
            {
                Match match = templateMatches[i];
                if (match.Length > 1)
                {
                    captureCut.Add (match.Groups[1].ToString());
                }
            }

            // Now build a string array large enough for values.
            string [] defaultValueArray = new string [captureCut.Count];
            string pattern = string.Empty;
            foreach (string str in captureCut)
            {
                if (pattern.Length > 0)
                    pattern += @";";
                pattern += str + @"=(.*)";
            }

            // Now, find the associated values.
            templateRegex = new Regex (pattern, RegexOptions.CultureInvariant);
            templateMatches = templateRegex.Matches(pen.TemplateParameters);

            // The pen may have one of each associated cut or none at all. After setting
            // the default values, populate the template parameters array.
            for (int i = 0; i < templateMatches.Count; i++)
            {
                Match match = templateMatches[i];
                for (int j = 1; j < match.Groups.Count; j++)
                {
                    if (! string.IsNullOrEmpty(match.Groups[j].ToString()))
                    { 
                        if (j > 0 && j <= defaultValueArray.Length)
                            defaultValueArray[j-1] = match.Groups[j].ToString();
                    }
                }
            }

            // Build the controls.
            Double rowHeight = 20;
            TemplateParameters.RowDefinitions.Clear();
            for (Int32 i = 0; i < captureCut.Count; i++)
            {
                // Once for each row:
                //    TextBlock, TextBlock, TextBox
                //     Name        ":"     Data
                RowDefinitionCollection paramRows = TemplateParameters.RowDefinitions;
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(rowHeight);
                paramRows.Add(rowDefinition);

                // Parameter name.
                TextBlock dataAliasBlock = new TextBlock 
                {
                    Name        = Strings.strDataAliasBank + i.ToString(Strings.NumberFormat),
                    Text        = captureCut[i]
                };
                TemplateParameters.Children.Add(dataAliasBlock);
                dataAliasBlock.VerticalAlignment = VerticalAlignment.Center;
                dataAliasBlock.SetValue (Grid.RowProperty, i);
                dataAliasBlock.SetValue (Grid.ColumnProperty, 0);

                TextBlock colonBlock = new TextBlock { Text = @":"};
                TemplateParameters.Children.Add (colonBlock);
                colonBlock.VerticalAlignment = VerticalAlignment.Center;
                colonBlock.SetValue (Grid.RowProperty, i); 
                colonBlock.SetValue (Grid.ColumnProperty, 1);

                TextBox dataModifier = new TextBox 
                {
                    Name        = Strings.strModifierDataBank + i.ToString(Strings.NumberFormat)
                };
                TemplateParameters.Children.Add (dataModifier);
                dataModifier.SetValue (Grid.RowProperty, i); 

                if (null != defaultValueArray [i])
                {
                    dataModifier.Text = defaultValueArray[i];
                }
                dataModifier.Height = rowHeight;
                dataModifier.Padding = new Thickness (2, 0, 0, 0);
                dataModifier.SetValue (Grid.ColumnProperty, 2);
            }
        }

        /// <summary>
        /// Apply the edited settings to the pen, unless another live pen already
        /// uses the same data item.
        /// </summary>
        /// <param name="oldPen">The pen to update.</param>
        /// <param name="modifiedPen">The working copy holding the edits.</param>
        /// <param name="existingPens">The pens already on the graph.</param>
        /// <returns>True if the pen was updated.</returns>
        public bool Apply(Pen oldPen, Pen modifiedPen, PenCollection existingPens)
        {
            // Check to make sure something has been selected.
            object dataSourceSelected = ComboDataSource.SelectedItem;
            if (dataSourceSelected == null)
                return false;

            object templateNameSelected = ComboTemplateName.SelectedItem;
            if (templateNameSelected == null)
                return false;

            LivePen oldLivePen = oldPen as LivePen;
            LivePen modifiedLivePen = modifiedPen as LivePen;

            modifiedLivePen.DataSource = ComboDataSource.SelectedItem.ToString();
            modifiedLivePen.TemplateName = ComboTemplateName.SelectedItem.ToString();
            try
            {
                modifiedLivePen.ScaleFactor = Double.Parse(ScaleFactor.Text);
                ScaleFactor.Text = modifiedLivePen.ScaleFactor.ToString("0.000000");
            }
            catch (Exception)
            {
                modifiedLivePen.ScaleFactor = 1.0;
                ScaleFactor.Text = "1.00000";
                SelectMessage.Text = Strings.strScaleFactorParseError;
                return false;
            }

            // For every field in the template string panel, concatenate
            // the text block names and text box values.
            modifiedLivePen.TemplateParameters = string.Empty;
            foreach (UIElement e in TemplateParameters.Children)
            {
                if (e is TextBlock)
                {
                    TextBlock tb = e as TextBlock;
                    if (tb.Name.StartsWith(Strings.strDataAliasBank))
                    {
                        TextBox tbox =
                        TemplateParameters.FindName(tb.Name.Replace(Strings.strDataAliasBank, Strings.strModifierDataBank))
                            as TextBox;
                        modifiedLivePen.TemplateParameters += tb.Text + Strings.strEquals + tbox.Text.Replace(Strings.strNonAlpha, string.Empty) + Strings.strNonAlpha;
                    }
                }
            }
            
            foreach (Pen pen in existingPens)
            {
                if (pen is LivePen)
                {
                    LivePen livePen = pen as LivePen;
                    if (livePen != oldLivePen
                        && livePen.DataSource.Equals(modifiedLivePen.DataSource, StringComparison.Ordinal)
                        && livePen.TemplateName.Equals(modifiedLivePen.TemplateName, StringComparison.Ordinal)
                        && livePen.TemplateParameters.Equals(modifiedLivePen.TemplateParameters, StringComparison.Ordinal))
                    {
                        SelectMessage.Text = Strings.strDataItemAlreadyUsed;
                        return false;
                    }
                }
            }

            // Update the pen.
            oldPen.Id = modifiedPen.Id;
            oldLivePen.Description = Description.Text;
            oldLivePen.DataSource = modifiedLivePen.DataSource;
            oldLivePen.TemplateName = modifiedLivePen.TemplateName;
            oldLivePen.TemplateParameters = modifiedLivePen.TemplateParameters;
            oldLivePen.ScaleFactor = modifiedLivePen.ScaleFactor;
            return true;
        }
    }

    /// <summary>
    /// A class struct for passing get data source definition completed parameters.
    /// </summary>
    public class GotDefinitionsEventArgs : EventArgs
    {
        /// <summary>
        /// Stored status
        /// </summary>
        private LiveDataMuxResponseStatus status;

        /// <summary>
        /// Stored message
        /// </summary>
        private string message;

        /// <summary>
        /// Stored data as bytes.
        /// </summary>
        private byte[] dataBytes;

        /// <summary>
        /// Get status
        /// </summary>
        public LiveDataMuxResponseStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        /// <summary>
        /// Get or set message
        /// </summary>
        public string Message 
        {
            get { return this.message; }
            set { this.message = value; }
        }

        /// <summary>
        /// Get or set the data
        /// </summary>
        public byte[] DataBytes
        {
            get { return this.dataBytes; }
            set { this.dataBytes = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GotDefinitionsEventArgs (LiveDataMuxResponseStatus status,
                                        string message,  byte[] dataBytes)
        {
            Status = status;
            Message = message;
            DataBytes = dataBytes;
        }
    }

    /// <summary>
    /// Provides the string resources and formats status values.
    /// </summary>
    public class LocalizedStrings
    {
        public LocalizedStrings ()
        {
        }

        public Strings StringResource
        {
            get { return strings; }
        }

        public static string HistoryReaderStatusToString(Int32 status)
        {
            switch (status)
            {
                case (Int32) HistoryReaderResponseStatus.Ok:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.Ok, status);
                case (Int32) HistoryReaderResponseStatus.NotInitialized:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.NotInitialized, status);
                case (Int32) HistoryReaderResponseStatus.NotReachable:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.NotReachable, status);
                case (Int32) HistoryReaderResponseStatus.ItemNotFound:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.ItemNotFound, status);
                case (Int32) HistoryReaderResponseStatus.TransportFailure:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.TransportFailure, status);
                case (Int32) HistoryReaderResponseStatus.BadParameters:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.BadParameters, status);
                case (Int32) HistoryReaderResponseStatus.TemplatePrepared:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.TemplatePrepared, status);
                case (Int32) HistoryReaderResponseStatus.UnknownStatus:
                    return string.Format(Strings.LiveDataMuxStatus, HistoryReaderResponseStatus.UnknownStatus, status);
                default:
                    return string.Format(Strings.LiveDataMuxStatus, Strings.strUndefinedStatus, status);
            }
        }

        public static string LiveDataMuxStatusToString (LiveDataMuxResponseStatus status)
        {
            return string.Format(Strings.LiveDataMuxStatus, status, (Int32) status);
        }

        /// <summary>
        /// Shared instance of the string resource.
        /// </summary>
        private static Strings strings = new Strings ();
    }
}
