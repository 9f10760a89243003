/*
 * Holds the fixed strings used to talk to the nisysapi web service. These are the names of
 * elements and attributes found in its results, the names of the functions it offers, and the
 * names of input parameters sent with a request. Indexed inputs come either as printf-style _Fmt
 * patterns or as prefixes ending in an underscore.
 */
using System;

namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Every member is const, so each value is copied into the code that uses it at compile time
    /// rather than read from this class at run time.
    /// </summary>
    internal static class Constants
  {
    public const string kSysAPIWebServiceName = "nisysapi";
    public const string kSysAPIWebServiceCmd = "server";
    public const string kResultsElementName = "NISysAPI_Results";
    public const string kHRESULTAttributeName = "hr";
    public const string kVersionAttributeName = "version";
    public const string kPropertyBagsElementName = "PropertyBags";
    public const string kPropertyBagElementName = "PropertyBag";
    public const string kPropertyElementName = "Property";
    /// <summary>
    /// A property is identified by its tag and type attributes, not by its element name.
    /// </summary>
    public const string kPropertyTagAttributeName = "tag";
    public const string kPropertyTypeAttributeName = "type";

    public const string kSystemExpertsElementName = "SystemExperts";
    public const string kExpertInfoElementName = "ExpertInfo";
    public const string kProductIDAttributeName = "productID";
    public const string kProductDisplayNameAttributeName = "productDisplayName";
    public const string kProductVersionAttributeName = "productVersion";
    public const string kProgrammaticNameAttributeName = "programmaticName";
    public const string kURIsElementName = "URIs";
    public const string kURIElementName = "URI";

    public const string kDetailedResultElementName = "DetailedResult";


    /// <summary>
    /// The input name for a notification context is Context (kNotificationContextInputName), not
    /// either of these strings.
    /// </summary>
    public const string kNotifyReasonElementName = "NotifyReason";
    public const string kNotifyReasonAttributeName = "reason";
    public const string kNotificationContextElementName = "NotificationContext";
    public const string kNotificationContextAttributeName = "context";

    public const string kPersistChangesElementName = "PersistChanges";

    public const string kRenameAliasResultElementName = "RenameAliasResult";
    public const string kConflictExistedAttributeName = "conflictExisted";

    public const string kRequiresRestartAttributeName = "requiresRestart";

    public const string kDebugInformationElementName = "DebugInformation";


    public const string kInvalidCharElementName = "InvalidChar";
    public const string kItemAttributeName = "item";
    public const string kPositionAttributeName = "position";

    /// <summary>
    /// The attribute constants below carry the state, percent complete and firmware version of a
    /// firmware check result.
    /// </summary>
    public const string kCheckFirmwareResultElementName = "CheckFirmwareResult";
    public const string kCheckFirmwareStateAttributeName = "state";
    public const string kCheckFirmwarePercentAttributeName = "percentComplete";
    public const string kCheckFirmwareVersionAttributeName = "firmwareVersion";

    /// <summary>
    /// The delete result element is DeleteResult; DeleteItem is the function name, kept in
    /// kDeleteItem.
    /// </summary>
    public const string kDeleteItemElementName = "DeleteResult";
    public const string kDeleteItemOthersDeletedAttributeName = "otherItemsDeleted";

    // SysAPI Web Service Functions
    public const string kSearchForItemsAndProperties = "SearchForItemsAndProperties";
    public const string kEnumSystemExperts = "EnumSystemExperts";
    public const string kGetPropertiesOfItem = "GetPropertiesOfItem";
    public const string kSearchForItemNames = "SearchForItemNames";
    public const string kPerformDeviceReset = "PerformDeviceReset";
    public const string kDiagnosticSelfTest = "DiagnosticSelfTest";
    public const string kDiagnosticSelfCalibrate = "DiagnosticSelfCalibrate";
    public const string kPopulateOrRefreshProperties = "PopulateOrRefreshProperties";
    public const string kRenameAlias = "RenameAlias";
    public const string kPersistPropertyChanges = "PersistPropertyChanges";
    public const string kRegisterNotifications = "RegisterNotifications";
    public const string kWaitForNotification = "WaitForNotification";
    public const string kUnregisterNotifications = "UnregisterNotifications";
    public const string kBeginFirmwareChange = "BeginFirmwareChange";
    public const string kUpdateFirmwareVersion = "UpdateFirmwareVersion";
    public const string kUpdateFirmwareImage = "UpdateFirmwareImage";
    public const string kEraseFirmware = "EraseFirmware";
    public const string kCheckFirmwareStatus = "CheckFirmwareStatus";
    public const string kDeleteItem = "DeleteItem";

    // SysAPI Web Service Input Parameter Names
    public const string kParameterSeparator = "&";
    public const string kVersionInputName = "Version";
    public const string kFunctionInputName = "Function";
    public const string kPluginsInputName = "Plugins";
    public const string kItemsInputName = "Items";
    public const string kNbrPropertyBagsInputName = "NbrBags";

    /// <summary>
    /// %lu is a C printf specifier that String.Format does not recognise, so each %lu in these
    /// patterns must be replaced in order by other means. For example, bag 0 and tag 2 turn
    /// Tag_%lu_%lu into Tag_0_2.
    /// </summary>
    public const string kNbrPropertyTagsInputName_Fmt = "NbrTags_%lu";
    public const string kPropertyTagInputName_Fmt = "Tag_%lu_%lu";
    public const string kPropertyTypeInputName_Fmt = "Type_%lu_%lu";
    public const string kPropertyValueInputName_Fmt = "Value_%lu_%lu";

    public const string kFilterModeInputName = "FilterMode";
    public const string kDiagnosticModeInputName = "DiagnosticMode";

    /// <summary>
    /// These prefixes take a single index appended directly. Index 3 gives Tag_3, Type_3 and
    /// Value_3.
    /// </summary>
    public const string kNbrTagsInputName = "NbrTags";
    public const string kTagInputName = "Tag_";
    public const string kTypeInputName = "Type_";
    public const string kPropertyValueInputName = "Value_";
    public const string kAllowAsyncNotificationInputName = "AllowAsyncNotification";

    public const string kItemNameInputName = "ItemName";
    public const string kRenameValidationModeInputName = "RenameValidationMode";
    public const string kNotificationContextInputName = "Context";

    /// <summary>
    /// ValidateOnly is a value, not a parameter name, unlike the InputName constants around it.
    /// </summary>
    public const string kValidateButDoNotSave = "ValidateOnly";

    public const string kResponseEncodingName = "response_encoding";
    public const string kUtf8EncodingName = "UTF-8";

    /// <summary>
    /// Firmware transfer inputs: stop tasks, image length, request token, overwrite and target
    /// firmware version.
    /// </summary>
    public const string kBeginFirmwareChangeStopTasksName = "StopTasks";
    public const string kBeginFirmwareChangeImageLengthName = "ImageLength";
    public const string kFirmwareRequestTokenName = "RequestToken";
    public const string kUpdateFirmwareOverwriteName = "Overwrite";
    public const string kUpdateFirmwareVersionName = "FirmwareVersion";

    public const string kDeleteModeInputName = "DeleteMode";
  }
}
