// Stand-in for the device's web server: the system-configuration service under /nisysapi/.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.SystemApi;

namespace Stubs.DeviceServer
{
    /// <summary>
    /// The paths /nisysapi/server, /nisysapi/server_authenticated and /nisysapi/server_firmware.
    /// Items are property bags in their wire form (Property elements with hex tag and type), loaded
    /// from a file with the experts; an item's URI is http://localhost/EXPERT/NAME.
    /// </summary>
    public class SystemConfigService
    {
        /// <summary>
        /// A firmware change on one item: opened by BeginFirmwareChange, started by an update or
        /// an erase, and advanced by each status poll.
        /// </summary>
        private class FirmwareJob
        {
            public string Token;
            public int ImageLength;
            public bool Started;
            public string NewVersion;
            public int Percent;
        }

        private readonly List<XElement> _items;
        private readonly List<XElement> _experts;
        private readonly Dictionary<XElement, FirmwareJob> _firmware = new Dictionary<XElement, FirmwareJob>();

        public SystemConfigService(string dataFile)
        {
            var data = XDocument.Load(dataFile).Root;
            _items = data.Element("PropertyBags").Elements("PropertyBag").ToList();
            _experts = data.Element("SystemExperts").Elements("ExpertInfo").ToList();
        }

        public void Handle(Request request)
        {
            var response = request.Context.Response;
            if (request.Path != "/nisysapi/server" && !request.LoggedIn)
            {
                DeviceServer.Reply(response, 403, null, null);
                return;
            }

            NameValueCollection form;
            byte[] image = null;
            string imageName = null;
            if (request.ContentType.StartsWith("multipart/form-data"))
            {
                var names = new Dictionary<string, string>();
                var parts = DeviceServer.ReadMultipart(request, names);
                form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(parts["form_data"]));
                parts.TryGetValue("attached_contents", out image);
                names.TryGetValue("attached_contents", out imageName);
            }
            else
                form = request.Form;

            if (form["encrypted_data"] != null)
            {
                if (request.Session == null || request.Session.EncryptKey == null)
                {
                    DeviceServer.ReplyXml(response, Results(mxSysErrorCode.E_SYSAPI_DECRYPTION_FAILED));
                    return;
                }
                byte[] plain;
                NIAuthenticator.Decrypt(request.Session.EncryptKey, AuthService.FromBase64Url(form["encrypted_data"]), out plain);
                form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(plain));
            }

            string[] experts = form["Plugins"] != null ? form["Plugins"].Split(',') : _experts.Select(e => (string)e.Attribute("programmaticName")).ToArray();
            var inExperts = _items.Where(i => experts.Contains(Expert(i), StringComparer.OrdinalIgnoreCase)).ToList();
            XElement item = form["Items"] == null ? null : inExperts.FirstOrDefault(i => string.Equals(Name(i), form["Items"], StringComparison.OrdinalIgnoreCase));
            string function = form["Function"];
            if (item == null && form["Items"] != null)
            {
                DeviceServer.ReplyXml(response, Results(mxSysErrorCode.E_SYSAPI_ITEM_NOT_EXIST));
                return;
            }

            switch (function)
            {
                case "SearchForItemsAndProperties":
                    var filter = Bag(form, "0_", Hex(form["NbrTags_0"]));
                    var found = inExperts.Where(i => Matches(i, (FilterMode)Hex(form["FilterMode"]), filter));
                    DeviceServer.ReplyXml(response, Results(mxSysErrorCode.S_OK, new XElement("PropertyBags", found.Select(i => new XElement(i)))));
                    return;
                case "SearchForItemNames":
                    DeviceServer.ReplyXml(response, Results(mxSysErrorCode.S_OK, new XElement("URIs", inExperts.Select(i => new XElement("URI", Uri(i))))));
                    return;
                case "GetPropertiesOfItem":
                    DeviceServer.ReplyXml(response, Results(mxSysErrorCode.S_OK, new XElement("PropertyBag", item.Elements("Property"))));
                    return;
                case "EnumSystemExperts":
                    DeviceServer.ReplyXml(response, Results(mxSysErrorCode.S_OK, new XElement("SystemExperts", _experts)));
                    return;
                case "PopulateOrRefreshProperties":
                    var tags = Tags(form);
                    DeviceServer.ReplyXml(response, Results(mxSysErrorCode.S_OK, new XElement("PropertyBag", item.Elements("Property").Where(p => tags.Count == 0 || tags.Contains(Tag(p))))));
                    return;
                case "CheckFirmwareStatus":
                    DeviceServer.ReplyXml(response, CheckFirmwareStatus(item));
                    return;
            }

            if (request.Path == "/nisysapi/server_firmware")
                DeviceServer.ReplyXml(response, Firmware(function, form, item, image, imageName));
            else if (request.Path == "/nisysapi/server_authenticated")
                DeviceServer.ReplyXml(response, Change(function, form, item));
            else
                DeviceServer.Reply(response, 404, null, null);
        }

        #region Items

        private static string Uri(XElement item)
        {
            return item.Elements("Property").First(p => Tag(p) == (int)AttributeTagID.ItemURI).Value;
        }

        private static string Expert(XElement item)
        {
            return Uri(item).Split('/')[3];
        }

        private static string Name(XElement item)
        {
            return Uri(item).Split('/')[4];
        }

        private static int Tag(XElement property)
        {
            return Convert.ToInt32((string)property.Attribute("tag"), 16);
        }

        private static int Hex(string value)
        {
            return value == null ? 0 : Convert.ToInt32(value, 16);
        }

        private static XElement Find(XElement item, int tag)
        {
            return item.Elements("Property").FirstOrDefault(p => Tag(p) == tag);
        }

        private static string Value(XElement item, AttributeTagID tag)
        {
            var property = Find(item, (int)tag);
            return property == null ? null : property.Value;
        }

        private static void Set(XElement item, int tag, int type, string value)
        {
            var property = Find(item, tag);
            if (property == null)
                item.Add(property = new XElement("Property", new XAttribute("tag", tag.ToString("X")), new XAttribute("type", type.ToString("X"))));
            property.Value = value;
        }

        private static uint Flags(XElement item, AttributeTagID tag)
        {
            string value = Value(item, tag);
            return value == null ? 0 : uint.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The properties posted as Tag_P_i, Type_P_i, Value_P_i, as wire elements.
        /// </summary>
        private static List<XElement> Bag(NameValueCollection form, string prefix, int count)
        {
            return Enumerable.Range(0, count).Select(i => new XElement("Property",
                new XAttribute("tag", form["Tag_" + prefix + i]), new XAttribute("type", form["Type_" + prefix + i]), form["Value_" + prefix + i])).ToList();
        }

        private static List<int> Tags(NameValueCollection form)
        {
            return Enumerable.Range(0, Hex(form["NbrTags"])).Select(i => Hex(form["Tag_" + i])).ToList();
        }

        /// <summary>
        /// Whether two wire properties hold the same value: numbers compare as numbers, the rest
        /// as text.
        /// </summary>
        private static bool SameValue(XElement a, XElement b)
        {
            int type = Hex((string)a.Attribute("type"));
            if (type != Hex((string)b.Attribute("type")))
                return false;
            if (type == (int)AttributeType.Bool)
                return (a.Value.Trim() == "1") == (b.Value.Trim() == "1");
            if (type >= (int)AttributeType.Int && type <= (int)AttributeType.Double)
                return double.Parse(a.Value, CultureInfo.InvariantCulture) == double.Parse(b.Value, CultureInfo.InvariantCulture);
            return a.Value == b.Value;
        }

        private static bool Matches(XElement item, FilterMode mode, List<XElement> filter)
        {
            Func<XElement, bool> has = f => { var p = Find(item, Tag(f)); return p != null && SameValue(p, f); };
            switch (mode)
            {
                case FilterMode.Any: return filter.Count == 0 || filter.Any(has);
                case FilterMode.None: return !filter.Any(has);
                case FilterMode.HasPropertyAll: return filter.All(f => Find(item, Tag(f)) != null);
                default: return filter.All(has);
            }
        }

        private static string Results(mxSysErrorCode hr, params XElement[] elements)
        {
            return new XElement("NISysAPI_Results", new XAttribute("hr", ((int)hr).ToString("X")), elements).ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Changes

        private string Change(string function, NameValueCollection form, XElement item)
        {
            switch (function)
            {
                case "RenameAlias":
                    return RenameAlias(item, form["ItemName"], (RenameValidationMode)Hex(form["RenameValidationMode"]));
                case "PersistPropertyChanges":
                    return PersistPropertyChanges(item, Bag(form, "0_", Hex(form["NbrTags_0"])), Tags(form), form["ValidateOnly"] == "1");
                case "PerformDeviceReset":
                    return Diagnostic(item, "Reset", Flags(item, AttributeTagID.SupportDeviceResetModes), (uint)Hex(form["DiagnosticMode"]), new XElement("DeleteResult"));
                case "DiagnosticSelfTest":
                    return Diagnostic(item, "Self-test", Flags(item, AttributeTagID.SupportSelfTestModes), (uint)Hex(form["DiagnosticMode"]));
                case "DiagnosticSelfCalibrate":
                    return Diagnostic(item, "Self-calibration", Value(item, AttributeTagID.CalIntSupport) == "1" ? 1u : 0u, 1);
                case "DeleteItem":
                    return DeleteItem(item, (DeleteValidationMode)Hex(form["DeleteMode"]));
            }
            return Results(mxSysErrorCode.E_SYSAPI_NOTIMPL);
        }

        private string RenameAlias(XElement item, string newName, RenameValidationMode mode)
        {
            string expert = Expert(item);
            Func<string, XElement> holder = n => _items.FirstOrDefault(i => i != item && Expert(i) == expert && string.Equals(Name(i), n, StringComparison.OrdinalIgnoreCase));
            XElement other = holder(newName);
            string otherUri = "";
            if (other != null)
            {
                if ((mode & RenameValidationMode.ForceIfNameExists) == 0)
                    return Results(mxSysErrorCode.E_SYSAPI_NAME_COLLISION);
                int n = 1;
                while (holder(newName + "_" + n) != null)
                    ++n;
                Find(other, (int)AttributeTagID.ItemURI).Value = otherUri = "http://localhost/" + expert + "/" + newName + "_" + n;
            }
            string uri = "http://localhost/" + expert + "/" + newName;
            Find(item, (int)AttributeTagID.ItemURI).Value = uri;
            return Results(mxSysErrorCode.S_OK, new XElement("RenameAliasResult", new XAttribute("conflictExisted", other != null ? "1" : "0"),
                new XElement("URIs", new XElement("URI", otherUri), new XElement("URI", uri))));
        }

        private string PersistPropertyChanges(XElement item, List<XElement> bag, List<int> changed, bool validateOnly)
        {
            var stored = bag.Where(p => changed.Contains(Tag(p))).ToList();
            foreach (var property in stored)
            {
                var old = Find(item, Tag(property));
                if (old != null && Hex((string)old.Attribute("type")) != Hex((string)property.Attribute("type")))
                    return Results(mxSysErrorCode.E_SYSAPI_PROP_MISMATCH, new XElement("PersistChanges"), new XElement("DetailedResult", "Tag " + (string)property.Attribute("tag") + " has another type"));
            }
            if (!validateOnly)
                foreach (var property in stored)
                    Set(item, Tag(property), Hex((string)property.Attribute("type")), property.Value);
            string tags = string.Join(", ", stored.Select(p => (string)p.Attribute("tag")));
            return Results(mxSysErrorCode.S_OK, new XElement("PersistChanges", new XAttribute("requiresRestart", "0")),
                new XElement("DetailedResult", (validateOnly ? "Validated " : "Stored ") + stored.Count + " properties: " + tags));
        }

        /// <summary>
        /// Runs a diagnostic when the item supports every bit of the mode.
        /// </summary>
        private static string Diagnostic(XElement item, string what, uint supported, uint mode, XElement first = null)
        {
            if (mode == 0 || (mode & ~supported) != 0)
                return Results(mxSysErrorCode.E_SYSAPI_INV_MODE);
            var detail = new XElement("DetailedResult", string.Format("{0} with mode {1} passed on {2}", what, mode, Name(item)));
            return first == null ? Results(mxSysErrorCode.S_OK, detail) : Results(mxSysErrorCode.S_OK, first, detail);
        }

        private string DeleteItem(XElement item, DeleteValidationMode mode)
        {
            string link = Value(item, AttributeTagID.ProvidesLinkName);
            var connected = link == null ? new List<XElement>() : _items.Where(i => Value(i, AttributeTagID.ConnectsToLinkName) == link).ToList();
            var deleted = new List<XElement> { item };
            if (mode == DeleteValidationMode.DeleteItemAndDependencies)
                deleted.AddRange(connected);
            if (mode != DeleteValidationMode.ValidateOnlyWithoutDeleting)
                _items.RemoveAll(deleted.Contains);
            string names = string.Join(", ", deleted.Select(Name));
            return Results(mxSysErrorCode.S_OK,
                new XElement("DeleteResult", new XAttribute("otherItemsDeleted", mode == DeleteValidationMode.DeleteItemAndDependencies && connected.Count > 0 ? "1" : "0")),
                new XElement("DetailedResult", (mode == DeleteValidationMode.ValidateOnlyWithoutDeleting ? "Would delete " : "Deleted ") + names));
        }

        #endregion

        #region Firmware

        private string Firmware(string function, NameValueCollection form, XElement item, byte[] image, string imageName)
        {
            if (function == "BeginFirmwareChange")
            {
                var begun = new FirmwareJob { Token = Guid.NewGuid().ToString(), ImageLength = Hex(form["ImageLength"]) };
                _firmware[item] = begun;
                return Results(mxSysErrorCode.S_OK, new XElement("DetailedResult", begun.Token));
            }

            FirmwareJob job;
            if (!_firmware.TryGetValue(item, out job) || job.Started || job.Token != form["RequestToken"])
                return Results(mxSysErrorCode.E_SYSAPI_FIRMWARE_WRONG_STATE);
            if (Value(item, AttributeTagID.FirmwareSupportUpdate) != "1")
                return Results(mxSysErrorCode.E_SYSAPI_FIRMWARE_WRONG_ITEM);
            switch (function)
            {
                case "UpdateFirmwareVersion":
                    int count = int.Parse(Value(item, AttributeTagID.FirmwareAvailVerCount) ?? "0", CultureInfo.InvariantCulture);
                    bool available = Enumerable.Range(0, count).Any(i => Value(item, AttributeTagID.FirmwareAvailVer0 + i) == form["FirmwareVersion"]);
                    if (!available)
                        return Results(mxSysErrorCode.E_SYSAPI_FIRMWARE_BAD_VERSION);
                    job.NewVersion = form["FirmwareVersion"];
                    break;
                case "UpdateFirmwareImage":
                    if (image == null || image.Length != job.ImageLength)
                        return Results(mxSysErrorCode.E_SYSAPI_FIRMWARE_BAD_IMAGE);
                    job.NewVersion = Path.GetFileNameWithoutExtension(imageName);
                    break;
                case "EraseFirmware":
                    break;
                default:
                    return Results(mxSysErrorCode.E_SYSAPI_NOTIMPL);
            }
            job.Started = true;
            return Results(mxSysErrorCode.S_OK);
        }

        /// <summary>
        /// A started change goes 50% further on each poll, then installs the new version (or
        /// erases the firmware) and reports the final state.
        /// </summary>
        private string CheckFirmwareStatus(XElement item)
        {
            FirmwareJob job;
            FirmwareUpdateStatus state;
            if (_firmware.TryGetValue(item, out job) && job.Started && (job.Percent += 50) < 100)
                state = FirmwareUpdateStatus.WritingFlashingNewImage;
            else
            {
                if (job != null && job.Started)
                {
                    _firmware.Remove(item);
                    if (job.NewVersion != null)
                        Set(item, (int)AttributeTagID.FirmwareRevision, (int)AttributeType.UnicodeString, job.NewVersion);
                    else
                        Find(item, (int)AttributeTagID.FirmwareRevision)?.Remove();
                }
                state = Value(item, AttributeTagID.FirmwareRevision) != null ? FirmwareUpdateStatus.InstalledNormalOperation : FirmwareUpdateStatus.NoneInstalled;
            }
            return Results(mxSysErrorCode.S_OK,
                new XElement("CheckFirmwareResult", new XAttribute("state", ((int)state).ToString("X")), new XAttribute("percentComplete", (job != null ? Math.Min(job.Percent, 100) : 100).ToString("X"))),
                new XElement("DetailedResult", state + " " + Value(item, AttributeTagID.FirmwareRevision)));
        }

        #endregion
    }
}
