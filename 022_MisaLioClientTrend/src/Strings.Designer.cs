namespace MisaLio.Client.Trend {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MisaLio.Client.Trend.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string strAddPen {
            get {
                return ResourceManager.GetString("strAddPen", resourceCulture);
            }
        }
        
        public static string strApply {
            get {
                return ResourceManager.GetString("strApply", resourceCulture);
            }
        }
        
        public static string strAvg {
            get {
                return ResourceManager.GetString("strAvg", resourceCulture);
            }
        }
        
        public static string strCancel {
            get {
                return ResourceManager.GetString("strCancel", resourceCulture);
            }
        }
        
        public static string strCannotDeserializeDataSourceDefinitions {
            get {
                return ResourceManager.GetString("strCannotDeserializeDataSourceDefinitions", resourceCulture);
            }
        }
        
        public static string strCannotGetDataSourceDefinitions {
            get {
                return ResourceManager.GetString("strCannotGetDataSourceDefinitions", resourceCulture);
            }
        }
        
        public static string strCannotLoadPenConfiguration {
            get {
                return ResourceManager.GetString("strCannotLoadPenConfiguration", resourceCulture);
            }
        }
        
        public static string strCannotLoadViewConfiguration {
            get {
                return ResourceManager.GetString("strCannotLoadViewConfiguration", resourceCulture);
            }
        }
        
        public static string strCannotSavePenConfiguration {
            get {
                return ResourceManager.GetString("strCannotSavePenConfiguration", resourceCulture);
            }
        }
        
        public static string strCannotSaveViewConfiguration {
            get {
                return ResourceManager.GetString("strCannotSaveViewConfiguration", resourceCulture);
            }
        }
        
        public static string strChart {
            get {
                return ResourceManager.GetString("strChart", resourceCulture);
            }
        }
        
        public static string strChart0 {
            get {
                return ResourceManager.GetString("strChart0", resourceCulture);
            }
        }
        
        public static string strChart1 {
            get {
                return ResourceManager.GetString("strChart1", resourceCulture);
            }
        }
        
        public static string strChart2 {
            get {
                return ResourceManager.GetString("strChart2", resourceCulture);
            }
        }
        
        public static string strChart3 {
            get {
                return ResourceManager.GetString("strChart3", resourceCulture);
            }
        }
        
        public static string strChartConfigurationLoaded {
            get {
                return ResourceManager.GetString("strChartConfigurationLoaded", resourceCulture);
            }
        }
        
        public static string strChartConfigurationSaved {
            get {
                return ResourceManager.GetString("strChartConfigurationSaved", resourceCulture);
            }
        }
        
        public static string strCharts {
            get {
                return ResourceManager.GetString("strCharts", resourceCulture);
            }
        }
        
        public static string strClose {
            get {
                return ResourceManager.GetString("strClose", resourceCulture);
            }
        }
        
        public static string strColor {
            get {
                return ResourceManager.GetString("strColor", resourceCulture);
            }
        }
        
        public static string strComma {
            get {
                return ResourceManager.GetString("strComma", resourceCulture);
            }
        }
        
        public static string strConfigureCharts {
            get {
                return ResourceManager.GetString("strConfigureCharts", resourceCulture);
            }
        }
        
        public static string strConfigureHistoricalPens {
            get {
                return ResourceManager.GetString("strConfigureHistoricalPens", resourceCulture);
            }
        }
        
        public static string strConfigureLivePens {
            get {
                return ResourceManager.GetString("strConfigureLivePens", resourceCulture);
            }
        }
        
        public static string strDataItemAlreadyUsed {
            get {
                return ResourceManager.GetString("strDataItemAlreadyUsed", resourceCulture);
            }
        }
        
        public static string strDataPointAlreadyUsed {
            get {
                return ResourceManager.GetString("strDataPointAlreadyUsed", resourceCulture);
            }
        }
        
        public static string strDatasource {
            get {
                return ResourceManager.GetString("strDatasource", resourceCulture);
            }
        }
        
        public static string strDelete {
            get {
                return ResourceManager.GetString("strDelete", resourceCulture);
            }
        }
        
        public static string strDelimiter {
            get {
                return ResourceManager.GetString("strDelimiter", resourceCulture);
            }
        }
        
        public static string strEnterSearchText {
            get {
                return ResourceManager.GetString("strEnterSearchText", resourceCulture);
            }
        }
        
        public static string strExportChartData {
            get {
                return ResourceManager.GetString("strExportChartData", resourceCulture);
            }
        }
        
        public static string strFixedRange {
            get {
                return ResourceManager.GetString("strFixedRange", resourceCulture);
            }
        }
        
        public static string strGridLines {
            get {
                return ResourceManager.GetString("strGridLines", resourceCulture);
            }
        }
        
        public static string strHigh {
            get {
                return ResourceManager.GetString("strHigh", resourceCulture);
            }
        }
        
        public static string strHistoricalDataPoint {
            get {
                return ResourceManager.GetString("strHistoricalDataPoint", resourceCulture);
            }
        }
        
        public static string strHistoricalDataServerReturnedBadStatus {
            get {
                return ResourceManager.GetString("strHistoricalDataServerReturnedBadStatus", resourceCulture);
            }
        }
        
        public static string strLast {
            get {
                return ResourceManager.GetString("strLast", resourceCulture);
            }
        }
        
        public static string strLeftScale {
            get {
                return ResourceManager.GetString("strLeftScale", resourceCulture);
            }
        }
        
        public static string strLeftScaleShort {
            get {
                return ResourceManager.GetString("strLeftScaleShort", resourceCulture);
            }
        }
        
        public static string strLiveDataServerReturnedBadStatus {
            get {
                return ResourceManager.GetString("strLiveDataServerReturnedBadStatus", resourceCulture);
            }
        }
        
        public static string strLivePenDescription {
            get {
                return ResourceManager.GetString("strLivePenDescription", resourceCulture);
            }
        }
        
        public static string strLoadingDatapointDefinitions {
            get {
                return ResourceManager.GetString("strLoadingDatapointDefinitions", resourceCulture);
            }
        }
        
        public static string strLoadingDatasourceDefinitions {
            get {
                return ResourceManager.GetString("strLoadingDatasourceDefinitions", resourceCulture);
            }
        }
        
        public static string strLoadPenConfig {
            get {
                return ResourceManager.GetString("strLoadPenConfig", resourceCulture);
            }
        }
        
        public static string strLocalCulture {
            get {
                return ResourceManager.GetString("strLocalCulture", resourceCulture);
            }
        }
        
        public static string strLocalTime {
            get {
                return ResourceManager.GetString("strLocalTime", resourceCulture);
            }
        }
        
        public static string strLow {
            get {
                return ResourceManager.GetString("strLow", resourceCulture);
            }
        }
        
        public static string strMaxRange {
            get {
                return ResourceManager.GetString("strMaxRange", resourceCulture);
            }
        }
        
        public static string strMessagePanel {
            get {
                return ResourceManager.GetString("strMessagePanel", resourceCulture);
            }
        }
        
        public static string strMinRange {
            get {
                return ResourceManager.GetString("strMinRange", resourceCulture);
            }
        }
        
        public static string strNoLiveOrHistoricalDataForScroller {
            get {
                return ResourceManager.GetString("strNoLiveOrHistoricalDataForScroller", resourceCulture);
            }
        }
        
        public static string strNoPenConfigurationLoaded {
            get {
                return ResourceManager.GetString("strNoPenConfigurationLoaded", resourceCulture);
            }
        }
        
        public static string strNoPens {
            get {
                return ResourceManager.GetString("strNoPens", resourceCulture);
            }
        }
        
        public static string strNoViewConfigurationLoaded {
            get {
                return ResourceManager.GetString("strNoViewConfigurationLoaded", resourceCulture);
            }
        }
        
        public static string strOk {
            get {
                return ResourceManager.GetString("strOk", resourceCulture);
            }
        }
        
        public static string strPenAppearance {
            get {
                return ResourceManager.GetString("strPenAppearance", resourceCulture);
            }
        }
        
        public static string strPenConfigurationLoaded {
            get {
                return ResourceManager.GetString("strPenConfigurationLoaded", resourceCulture);
            }
        }
        
        public static string strPenConfigurationSaved {
            get {
                return ResourceManager.GetString("strPenConfigurationSaved", resourceCulture);
            }
        }
        
        public static string strPenDescription {
            get {
                return ResourceManager.GetString("strPenDescription", resourceCulture);
            }
        }
        
        public static string strPens {
            get {
                return ResourceManager.GetString("strPens", resourceCulture);
            }
        }
        
        public static string strPenStyle {
            get {
                return ResourceManager.GetString("strPenStyle", resourceCulture);
            }
        }
        
        public static string strPenStyleBar {
            get {
                return ResourceManager.GetString("strPenStyleBar", resourceCulture);
            }
        }
        
        public static string strPenStyleHlc {
            get {
                return ResourceManager.GetString("strPenStyleHlc", resourceCulture);
            }
        }
        
        public static string strPenStyleLine {
            get {
                return ResourceManager.GetString("strPenStyleLine", resourceCulture);
            }
        }
        
        public static string strPenStylePoint {
            get {
                return ResourceManager.GetString("strPenStylePoint", resourceCulture);
            }
        }
        
        public static string strQuickSearchLabel {
            get {
                return ResourceManager.GetString("strQuickSearchLabel", resourceCulture);
            }
        }
        
        public static string strRightScale {
            get {
                return ResourceManager.GetString("strRightScale", resourceCulture);
            }
        }
        
        public static string strRightScaleShort {
            get {
                return ResourceManager.GetString("strRightScaleShort", resourceCulture);
            }
        }
        
        public static string strSamplingRate {
            get {
                return ResourceManager.GetString("strSamplingRate", resourceCulture);
            }
        }
        
        public static string strSamplingRateOneDay {
            get {
                return ResourceManager.GetString("strSamplingRateOneDay", resourceCulture);
            }
        }
        
        public static string strSamplingRateOneHour {
            get {
                return ResourceManager.GetString("strSamplingRateOneHour", resourceCulture);
            }
        }
        
        public static string strSamplingRateOneMin {
            get {
                return ResourceManager.GetString("strSamplingRateOneMin", resourceCulture);
            }
        }
        
        public static string strSamplingRateOneSec {
            get {
                return ResourceManager.GetString("strSamplingRateOneSec", resourceCulture);
            }
        }
        
        public static string strSamplingRateRaw {
            get {
                return ResourceManager.GetString("strSamplingRateRaw", resourceCulture);
            }
        }
        
        public static string strSamplingRateTenMin {
            get {
                return ResourceManager.GetString("strSamplingRateTenMin", resourceCulture);
            }
        }
        
        public static string strSamplingRateTenSec {
            get {
                return ResourceManager.GetString("strSamplingRateTenSec", resourceCulture);
            }
        }
        
        public static string strSavePenConfig {
            get {
                return ResourceManager.GetString("strSavePenConfig", resourceCulture);
            }
        }
        
        public static string strScale {
            get {
                return ResourceManager.GetString("strScale", resourceCulture);
            }
        }
        
        public static string strScaleFactor {
            get {
                return ResourceManager.GetString("strScaleFactor", resourceCulture);
            }
        }
        
        public static string strScaleFactorParseError {
            get {
                return ResourceManager.GetString("strScaleFactorParseError", resourceCulture);
            }
        }
        
        public static string strScroller {
            get {
                return ResourceManager.GetString("strScroller", resourceCulture);
            }
        }
        
        public static string strSelectDataPointDefinition {
            get {
                return ResourceManager.GetString("strSelectDataPointDefinition", resourceCulture);
            }
        }
        
        public static string strSemicolon {
            get {
                return ResourceManager.GetString("strSemicolon", resourceCulture);
            }
        }
        
        public static string strShortcutEightHours {
            get {
                return ResourceManager.GetString("strShortcutEightHours", resourceCulture);
            }
        }
        
        public static string strShortcutFiveMin {
            get {
                return ResourceManager.GetString("strShortcutFiveMin", resourceCulture);
            }
        }
        
        public static string strShortcutFourHours {
            get {
                return ResourceManager.GetString("strShortcutFourHours", resourceCulture);
            }
        }
        
        public static string strShortcutOneHour {
            get {
                return ResourceManager.GetString("strShortcutOneHour", resourceCulture);
            }
        }
        
        public static string strShortcutOneMin {
            get {
                return ResourceManager.GetString("strShortcutOneMin", resourceCulture);
            }
        }
        
        public static string strShortcutOneYear {
            get {
                return ResourceManager.GetString("strShortcutOneYear", resourceCulture);
            }
        }
        
        public static string strShortcutSevenDays {
            get {
                return ResourceManager.GetString("strShortcutSevenDays", resourceCulture);
            }
        }
        
        public static string strShortcutSixHours {
            get {
                return ResourceManager.GetString("strShortcutSixHours", resourceCulture);
            }
        }
        
        public static string strShortcutSixMonths {
            get {
                return ResourceManager.GetString("strShortcutSixMonths", resourceCulture);
            }
        }
        
        public static string strShortcutTenMin {
            get {
                return ResourceManager.GetString("strShortcutTenMin", resourceCulture);
            }
        }
        
        public static string strShortcutThirtyDays {
            get {
                return ResourceManager.GetString("strShortcutThirtyDays", resourceCulture);
            }
        }
        
        public static string strShortcutThirtyMin {
            get {
                return ResourceManager.GetString("strShortcutThirtyMin", resourceCulture);
            }
        }
        
        public static string strShortcutThreeMonths {
            get {
                return ResourceManager.GetString("strShortcutThreeMonths", resourceCulture);
            }
        }
        
        public static string strShortcutTwelveHours {
            get {
                return ResourceManager.GetString("strShortcutTwelveHours", resourceCulture);
            }
        }
        
        public static string strShortcutTwentyFourHours {
            get {
                return ResourceManager.GetString("strShortcutTwentyFourHours", resourceCulture);
            }
        }
        
        public static string strShortcutTwoHours {
            get {
                return ResourceManager.GetString("strShortcutTwoHours", resourceCulture);
            }
        }
        
        public static string strShowPenDescriptions {
            get {
                return ResourceManager.GetString("strShowPenDescriptions", resourceCulture);
            }
        }
        
        public static string strShowScale {
            get {
                return ResourceManager.GetString("strShowScale", resourceCulture);
            }
        }
        
        public static string strStatus {
            get {
                return ResourceManager.GetString("strStatus", resourceCulture);
            }
        }
        
        public static string strTab {
            get {
                return ResourceManager.GetString("strTab", resourceCulture);
            }
        }
        
        public static string strTemplate {
            get {
                return ResourceManager.GetString("strTemplate", resourceCulture);
            }
        }
        
        public static string strTemplateParameters {
            get {
                return ResourceManager.GetString("strTemplateParameters", resourceCulture);
            }
        }
        
        public static string strTemplateStrings {
            get {
                return ResourceManager.GetString("strTemplateStrings", resourceCulture);
            }
        }
        
        public static string strThickness {
            get {
                return ResourceManager.GetString("strThickness", resourceCulture);
            }
        }
        
        public static string strTimeFormat {
            get {
                return ResourceManager.GetString("strTimeFormat", resourceCulture);
            }
        }
        
        public static string strTimeframeShortcutsDay {
            get {
                return ResourceManager.GetString("strTimeframeShortcutsDay", resourceCulture);
            }
        }
        
        public static string strTimeframeShortcutsHour {
            get {
                return ResourceManager.GetString("strTimeframeShortcutsHour", resourceCulture);
            }
        }
        
        public static string strTimeframeShortcutsMin {
            get {
                return ResourceManager.GetString("strTimeframeShortcutsMin", resourceCulture);
            }
        }
        
        public static string strTimelineFrom {
            get {
                return ResourceManager.GetString("strTimelineFrom", resourceCulture);
            }
        }
        
        public static string strTimelineTo {
            get {
                return ResourceManager.GetString("strTimelineTo", resourceCulture);
            }
        }
        
        public static string strTimeZone {
            get {
                return ResourceManager.GetString("strTimeZone", resourceCulture);
            }
        }
        
        public static string strTrackingOn {
            get {
                return ResourceManager.GetString("strTrackingOn", resourceCulture);
            }
        }
        
        public static string strTrackingWarning1 {
            get {
                return ResourceManager.GetString("strTrackingWarning1", resourceCulture);
            }
        }
        
        public static string strTrackingWarning2 {
            get {
                return ResourceManager.GetString("strTrackingWarning2", resourceCulture);
            }
        }
        
        public static string strUtc {
            get {
                return ResourceManager.GetString("strUtc", resourceCulture);
            }
        }
        
        public static string strView {
            get {
                return ResourceManager.GetString("strView", resourceCulture);
            }
        }
        
        public static string strViewConfigurationLoaded {
            get {
                return ResourceManager.GetString("strViewConfigurationLoaded", resourceCulture);
            }
        }
        
        public static string strViewConfigurationSaved {
            get {
                return ResourceManager.GetString("strViewConfigurationSaved", resourceCulture);
            }
        }
        
        public static string LiveDataMuxStatus {
            get {
                return ResourceManager.GetString("LiveDataMuxStatus", resourceCulture);
            }
        }
        
        public static string NumberFormat {
            get {
                return ResourceManager.GetString("NumberFormat", resourceCulture);
            }
        }
        
        public static string strCannotConnectToLiveDataWebSite {
            get {
                return ResourceManager.GetString("strCannotConnectToLiveDataWebSite", resourceCulture);
            }
        }
        
        public static string strCannotServicesAtSite {
            get {
                return ResourceManager.GetString("strCannotServicesAtSite", resourceCulture);
            }
        }
        
        public static string strColon {
            get {
                return ResourceManager.GetString("strColon", resourceCulture);
            }
        }
        
        public static string strDataAliasBank {
            get {
                return ResourceManager.GetString("strDataAliasBank", resourceCulture);
            }
        }
        
        public static string strDataPointMustBeNumeric {
            get {
                return ResourceManager.GetString("strDataPointMustBeNumeric", resourceCulture);
            }
        }
        
        public static string strDataPointTopologyError {
            get {
                return ResourceManager.GetString("strDataPointTopologyError", resourceCulture);
            }
        }
        
        public static string strDataReceivedMustBeHookedBeforeCallingGetData {
            get {
                return ResourceManager.GetString("strDataReceivedMustBeHookedBeforeCallingGetData", resourceCulture);
            }
        }
        
        public static string strDispatcherMustBeStoppedToReinitialize {
            get {
                return ResourceManager.GetString("strDispatcherMustBeStoppedToReinitialize", resourceCulture);
            }
        }
        
        public static string strDispatcherNotInitializedWithPens {
            get {
                return ResourceManager.GetString("strDispatcherNotInitializedWithPens", resourceCulture);
            }
        }
        
        public static string strEquals {
            get {
                return ResourceManager.GetString("strEquals", resourceCulture);
            }
        }
        
        public static string strExceptionInDataPointDispatcher {
            get {
                return ResourceManager.GetString("strExceptionInDataPointDispatcher", resourceCulture);
            }
        }
        
        public static string strFailedToReadDefinitions {
            get {
                return ResourceManager.GetString("strFailedToReadDefinitions", resourceCulture);
            }
        }
        
        public static string strIdsMustBeUniqueToUsePensOfPrivateDispatcher {
            get {
                return ResourceManager.GetString("strIdsMustBeUniqueToUsePensOfPrivateDispatcher", resourceCulture);
            }
        }
        
        public static string strLiveDataServerReturnedOk {
            get {
                return ResourceManager.GetString("strLiveDataServerReturnedOk", resourceCulture);
            }
        }
        
        public static string strMisaLioHistoryReaderWebServiceEndpoint {
            get {
                return ResourceManager.GetString("strMisaLioHistoryReaderWebServiceEndpoint", resourceCulture);
            }
        }
        
        public static string strModifierDataBank {
            get {
                return ResourceManager.GetString("strModifierDataBank", resourceCulture);
            }
        }
        
        public static string strNoMessageReturned {
            get {
                return ResourceManager.GetString("strNoMessageReturned", resourceCulture);
            }
        }
        
        public static string strNonAlpha {
            get {
                return ResourceManager.GetString("strNonAlpha", resourceCulture);
            }
        }
        
        public static string strRequestReturnedNoData {
            get {
                return ResourceManager.GetString("strRequestReturnedNoData", resourceCulture);
            }
        }
        
        public static string strUnableToConnectToWebService {
            get {
                return ResourceManager.GetString("strUnableToConnectToWebService", resourceCulture);
            }
        }
        
        public static string strUnableToMergeTrendResultsError {
            get {
                return ResourceManager.GetString("strUnableToMergeTrendResultsError", resourceCulture);
            }
        }
        
        public static string strUndefinedStatus {
            get {
                return ResourceManager.GetString("strUndefinedStatus", resourceCulture);
            }
        }
        
        public static string strUnknownOrMissingParameter {
            get {
                return ResourceManager.GetString("strUnknownOrMissingParameter", resourceCulture);
            }
        }
        
        public static string strUnknownProblem {
            get {
                return ResourceManager.GetString("strUnknownProblem", resourceCulture);
            }
        }
        
        public static string strUnknownWebServiceException {
            get {
                return ResourceManager.GetString("strUnknownWebServiceException", resourceCulture);
            }
        }
    }
}
