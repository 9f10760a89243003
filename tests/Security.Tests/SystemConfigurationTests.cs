/*
 * Tests mxSysFramework against the server reached through Server. Each test builds a framework on
 * an NIAuthAuthenticator that wraps either a signed-in authenticator from LoggedIn or an anonymous
 * one on Server.BaseUri. Every framework call reports through a callback, and the private helpers
 * pass that callback's completion to Await so that each call reads as a returned value or tuple.
 * Calls run one after another, so a later call in a test sees the changes made by earlier ones.
 * Outcomes are checked as mxSysErrorCode values, covering success and each mapped failure.
 * Firmware polling runs either on a thread that pumps a System.Windows.Threading Dispatcher
 * (OnDispatcher with DispatcherContext) or without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.SystemApi;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// mxSysFramework and its error mapping against the stand-in device server.
    /// </summary>
    public class SystemConfigurationTests : ServerTest
    {
        private string Target(string path = "")
        {
            return "http://127.0.0.1:" + Server.Port + path;
        }

        /// <summary>
        /// Every framework in these tests goes through NIAuthAuthenticator, so the NIAuthenticator
        /// passed in decides which session, if any, the calls carry.
        /// </summary>
        private static mxSysFramework Framework(NIAuthenticator auth)
        {
            return new mxSysFramework(new NIAuthAuthenticator(auth));
        }

        /// <summary>
        /// This authenticator has no login step, so its calls carry no session.
        /// ErrorsReachTheCallbackAsCodes relies on this to get the unauthorized code.
        /// </summary>
        private mxSysFramework Anonymous()
        {
            return Framework(new NIAuthenticator(Server.BaseUri));
        }

        /// <summary>
        /// Keeps the bag and the code from the callback and drops the item URI that comes back as
        /// its third argument. Tests use this both to read items and to read back stored values
        /// after a change.
        /// </summary>
        private static (SysPropertyBag Bag, mxSysErrorCode Result) Properties(mxSysFramework framework, string uri)
        {
            return Await<(SysPropertyBag, mxSysErrorCode)>(done => framework.GetPropertiesOfItem(uri, (bag, result, u) => done((bag, result)), null));
        }

        /// <summary>
        /// Flattens the returned URIs into a list and ignores the result code. A failed search
        /// therefore shows up only as an empty or short list.
        /// </summary>
        private static List<string> Names(mxSysFramework framework, string uri)
        {
            return Await<List<string>>(done => framework.SearchForItemNames(uri, (uris, result, u) => done(uris.ToList()), null));
        }

        [Fact]
        public void SearchFindsItemsAllOrFiltered()
        {
            var framework = Anonymous();
            var filter = framework.CreateFilterBag();
            // Filters on the link name, so FilterMode.All returns the items that connect to
            // Chassis1 and FilterMode.None returns the rest.
            filter.SetProperty(AttributeTagID.ConnectsToLinkName, "Chassis1");
            Func<FilterMode, SysPropertyBag, List<SysPropertyBag>> search = (mode, bag) => Await<List<SysPropertyBag>>(done =>
                framework.SearchForItemsAndPropertiesFiltered(Target(), mode, bag, (bags, result, u) => done(bags), null));

            var all = Await<List<SysPropertyBag>>(done => framework.SearchForItemsAndProperties(Target(), (bags, result, u) => done(bags), null));
            var connected = search(FilterMode.All, filter);
            var others = search(FilterMode.None, filter);

            // Of the three items, the two modules match the filter and the controller does not.
            // The filtered and negated searches together therefore cover all of them.
            Assert.Equal(3, all.Count);
            Assert.Equal("http://127.0.0.1/controller/Controller1", all[0].GetProperty<string>(AttributeTagID.ItemURI));
            Assert.Equal(new[] { "Analog Input 9201", "Digital I/O 9401" }, connected.Select(b => b.GetProperty<string>(AttributeTagID.ModelName)));
            Assert.Equal("RT Controller 9030", others.Single().GetProperty<string>(AttributeTagID.ModelName));
        }

        [Fact]
        public void SearchForItemNamesListsAnExpertsItems()
        {
            Assert.Equal(new[] { "http://127.0.0.1/modules/Mod1", "http://127.0.0.1/modules/Mod2" }, Names(Anonymous(), Target("/modules")));
        }

        [Fact]
        public void ItemPropertiesAreReadAndRefreshed()
        {
            var framework = Anonymous();
            var read = Properties(framework, Target("/modules/Mod1"));
            var missing = Properties(framework, Target("/modules/Mod9"));
            var bag = new SysPropertyBag();
            bag.SetProperty(AttributeTagID.ItemURI, Target("/controller/Controller1"));
            // Asks for only two tags on a bag that holds nothing but an item URI. The callback is
            // expected to hand back the same bag instance, filled in place.
            var refreshed = Await<(SysPropertyBag, mxSysErrorCode)>(done => framework.PopulateOrRefreshProperties(bag, (b, result, u) => done((b, result)), null,
                AttributeTagID.SerialNumber, AttributeTagID.SupportSelfTestModes));

            Assert.Equal(mxSysErrorCode.S_OK, read.Result);
            Assert.Equal(1, read.Bag.GetProperty<int>(AttributeTagID.SlotNumber));
            Assert.Equal(mxSysErrorCode.E_SYSAPI_ITEM_NOT_EXIST, missing.Result);
            Assert.Same(bag, refreshed.Item1);
            Assert.Equal("01A2B3C4", bag.GetProperty<string>(AttributeTagID.SerialNumber));
            Assert.Equal(5u, bag.GetProperty<uint>(AttributeTagID.SupportSelfTestModes));
            // Three tags: the ItemURI set by hand plus the two requested, so the refresh adds
            // nothing beyond what was asked for.
            Assert.Equal(3, bag.PropertyTags.Count());
        }

        [Fact]
        public void EnumSystemExpertsListsTheExperts()
        {
            var experts = Await<List<mxSysExpertInfo>>(done => Anonymous().EnumSystemExperts(Target(), (e, result, u) => done(e.ToList()), null));

            Assert.Equal(new[] { "controller", "modules" }, experts.Select(e => e.ProgrammaticName));
            // Experts come back in the order the server lists them, so index 1 is the modules
            // expert.
            Assert.Equal(new Guid("0a9b8c7d-6e5f-4a3b-8c2d-665544332211"), experts[1].ProductId);
        }

        /// <summary>
        /// The callback's four leading values are a conflict flag, the URI the other item ends up
        /// with, the renamed item's new URI and the code. The trailing user-state argument is
        /// dropped.
        /// </summary>
        private static (bool Conflict, string Other, string Renamed, mxSysErrorCode Result) Rename(mxSysFramework framework, string uri, string name, RenameValidationMode mode)
        {
            return Await<(bool, string, string, mxSysErrorCode)>(done => framework.RenameAlias(uri, name, mode, (c, other, renamed, result, u) => done((c, other, renamed, result)), null));
        }

        [Fact]
        public void RenameAliasHandlesANameConflict()
        {
            var framework = Framework(LoggedIn());

            var plain = Rename(framework, Target("/modules/Mod1"), "Input", RenameValidationMode.None);
            // "input" differs from the existing "Input" only by case, and the test expects a
            // collision, so names are compared without regard to case.
            var refused = Rename(framework, Target("/modules/Mod2"), "input", RenameValidationMode.None);
            // With ForceIfNameExists the rename succeeds, and the item already holding the name is
            // moved aside to Input_1.
            var forced = Rename(framework, Target("/modules/Mod2"), "Input", RenameValidationMode.ForceIfNameExists);

            Assert.Equal((false, "", "http://127.0.0.1/modules/Input", mxSysErrorCode.S_OK), plain);
            Assert.Equal(mxSysErrorCode.E_SYSAPI_NAME_COLLISION, refused.Result);
            Assert.Equal((true, "http://127.0.0.1/modules/Input_1", "http://127.0.0.1/modules/Input", mxSysErrorCode.S_OK), forced);
            // The listing keeps the items' original order: Mod1, now Input_1, comes before Mod2,
            // now Input.
            Assert.Equal(new[] { "http://127.0.0.1/modules/Input_1", "http://127.0.0.1/modules/Input" }, Names(framework, Target("/modules")));
        }

        private static (string Detail, mxSysErrorCode Result) Persist(mxSysFramework framework, SysPropertyBag bag, bool validateOnly, bool encrypt)
        {
            // Keeps only the detail text and the code; the callback's restart flag is discarded.
            return Await<(string, mxSysErrorCode)>(done => framework.PersistPropertyChanges(bag, validateOnly, encrypt, (restart, detail, result, u) => done((detail, result)), null));
        }

        [Fact]
        public void PersistPropertyChangesStoresChangedTags()
        {
            var auth = LoggedIn();
            var framework = Framework(auth);
            var bag = Properties(framework, Target("/modules/Mod1")).Bag;
            // Both SetProperty calls mark their tags as changed, which is what
            // PersistPropertyChanges sends. The first persist's detail therefore names exactly two
            // tags.
            bag.SetProperty(AttributeTagID.SlotNumber, 3);
            bag.SetProperty(AttributeTagID.CalMiscComments, "checked");

            var plain = Persist(framework, bag, false, false);
            bag.SetProperty(AttributeTagID.SlotNumber, 4);
            // With validateOnly set, the server checks slot 4 but does not store it. The read
            // taken straight afterwards still shows 3.
            var validated = Persist(framework, bag, true, false);
            var afterValidation = Properties(framework, Target("/modules/Mod1")).Bag;
            bag.SetProperty(AttributeTagID.CalMiscComments, "sealed");
            var encrypted = Persist(framework, bag, false, true);
            var stored = Properties(framework, Target("/modules/Mod1")).Bag;

            Assert.Equal(mxSysErrorCode.S_OK, plain.Result);
            Assert.Equal("Stored 2 properties: 100B000, 102D000", plain.Detail);
            Assert.Equal(mxSysErrorCode.S_OK, validated.Result);
            Assert.Equal(3, afterValidation.GetProperty<int>(AttributeTagID.SlotNumber));
            Assert.Equal(mxSysErrorCode.S_OK, encrypted.Result);
            Assert.NotNull(auth.EncryptKey);
            Assert.Equal("sealed", stored.GetProperty<string>(AttributeTagID.CalMiscComments));
            // The slot on the device is still 3 even though the bag holds 4 at the encrypted
            // persist. Only the comments change is expected to reach the device, and ChangedTags
            // ends up empty.
            Assert.Equal(3, stored.GetProperty<int>(AttributeTagID.SlotNumber));
            Assert.Empty(bag.ChangedTags);
        }

        [Fact]
        public void PersistPropertyChangesRefusesAnotherType()
        {
            var framework = Framework(LoggedIn());
            var bag = new SysPropertyBag();
            // The false argument keeps ItemURI out of ChangedTags, so only the slot tag is treated
            // as a change.
            bag.SetProperty(AttributeTagID.ItemURI, Target("/modules/Mod1"), false);
            bag.SetProperty(AttributeTagID.SlotNumber, "three");

            // A string for the integer slot tag maps to PROP_MISMATCH. The failed persist leaves
            // the slot tag in ChangedTags, which is why it still holds exactly one tag.
            Assert.Equal(mxSysErrorCode.E_SYSAPI_PROP_MISMATCH, Persist(framework, bag, false, false).Result);
            Assert.Single(bag.ChangedTags);
        }

        [Fact]
        public void DiagnosticsRunInTheSupportedModes()
        {
            var framework = Framework(LoggedIn());
            Func<string, int, mxSysErrorCode> reset = (uri, mode) => Await<mxSysErrorCode>(done => framework.PerformDeviceReset(uri, mode, (result, u) => done(result), null));
            Func<string, int, (string, mxSysErrorCode)> test = (uri, mode) => Await<(string, mxSysErrorCode)>(done => framework.DiagnosticSelfTest(uri, mode, (detail, result, u) => done((detail, result)), null));
            Func<string, (string, mxSysErrorCode)> calibrate = uri => Await<(string, mxSysErrorCode)>(done => framework.DiagnosticSelfCalibrate(uri, (detail, result, u) => done((detail, result)), null));

            Assert.Equal(mxSysErrorCode.S_OK, reset(Target("/controller/Controller1"), 1));
            Assert.Equal(mxSysErrorCode.E_SYSAPI_INV_MODE, reset(Target("/controller/Controller1"), 2));
            // Mode 5 equals the SupportSelfTestModes value the controller reports in
            // ItemPropertiesAreReadAndRefreshed.
            Assert.Equal(("Self-test with mode 5 passed on Controller1", mxSysErrorCode.S_OK), test(Target("/controller/Controller1"), 5));
            // Mode 1 on a module, like reset mode 2 and calibration on Mod1 below, maps to
            // INV_MODE rather than to a transport or item error.
            Assert.Equal(mxSysErrorCode.E_SYSAPI_INV_MODE, test(Target("/modules/Mod2"), 1).Item2);
            Assert.Equal(mxSysErrorCode.S_OK, calibrate(Target("/controller/Controller1")).Item2);
            Assert.Equal(mxSysErrorCode.E_SYSAPI_INV_MODE, calibrate(Target("/modules/Mod1")).Item2);
        }

        [Fact]
        public void DeleteItemValidatesOrDeletesWithDependencies()
        {
            var framework = Framework(LoggedIn());
            Func<DeleteValidationMode, (bool, string, mxSysErrorCode)> delete = mode => Await<(bool, string, mxSysErrorCode)>(done =>
                framework.DeleteItem(Target("/controller/Controller1"), mode, (others, detail, result, u) => done((others, detail, result)), null));

            // Validate-only reports what would go, but not the dependants, and removes nothing:
            // the count taken next is still all three items.
            var validated = delete(DeleteValidationMode.ValidateOnlyWithoutDeleting);
            int before = Names(framework, Target()).Count;
            var deleted = delete(DeleteValidationMode.DeleteItemAndDependencies);

            Assert.Equal((false, "Would delete Controller1", mxSysErrorCode.S_OK), validated);
            Assert.Equal(3, before);
            // Deleting the controller together with its dependencies takes both modules with it,
            // so the root listing comes back empty.
            Assert.Equal((true, "Deleted Controller1, Mod1, Mod2", mxSysErrorCode.S_OK), deleted);
            Assert.Empty(Names(framework, Target()));
        }

        /// <summary>
        /// Posts to a Dispatcher; Mono's WindowsBase has no DispatcherSynchronizationContext.
        /// </summary>
        private class DispatcherContext : SynchronizationContext
        {
            /// <summary>
            /// Every Post from this context is queued on this dispatcher. Send is not overridden,
            /// so it keeps SynchronizationContext's default of running the callback on the caller's
            /// thread.
            /// </summary>
            private readonly Dispatcher _dispatcher;

            public DispatcherContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, state);
            }
        }

        /// <summary>
        /// Runs start on a thread with a running Dispatcher, as PollFirmwareStatus needs.
        /// </summary>
        private static T OnDispatcher<T>(Action<Action<T>> start)
        {
            // Completed from the dispatcher thread and waited on by the test thread. TrySetResult
            // makes a second completion harmless.
            var done = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                // Creates the Dispatcher for this new thread. Installing the context on the same
                // thread lets framework callbacks that capture the current context be posted back
                // onto it.
                var dispatcher = Dispatcher.CurrentDispatcher;
                SynchronizationContext.SetSynchronizationContext(new DispatcherContext(dispatcher));
                // Start is queued instead of called directly, so it runs inside Dispatcher.Run
                // with the frame already pumping.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => start(value =>
                {
                    done.TrySetResult(value);
                    // Shutting down ends Dispatcher.Run, which lets the thread finish once the
                    // first result is in.
                    dispatcher.InvokeShutdown();
                })));
                Dispatcher.Run();
            });
            thread.Start();
            // Fails the test when no result arrives within Timeout instead of blocking forever.
            // Result is read only after a successful wait.
            Assert.True(done.Task.Wait(Timeout), "no completion within the timeout");
            return done.Task.Result;
        }

        /// <summary>
        /// Polls on a thread with a running Dispatcher, or on a thread-pool thread, which has no
        /// synchronization context.
        /// </summary>
        private static (FirmwareUpdateStatus State, List<int> Progress) Poll(mxSysFramework framework, string uri, bool onDispatcher = true)
        {
            // Each progress callback appends its percentage. The final callback hands back the
            // state together with this same list, so Progress holds every report made before
            // completion.
            var progress = new List<int>();
            Action<Action<(FirmwareUpdateStatus, List<int>)>> start = done => framework.PollFirmwareStatus(uri,
                (state, percent, result, u) => progress.Add(percent), (state, detail, result, u) => done((state, progress)), null);
            return onDispatcher ? OnDispatcher(start) : Await(start);
        }

        [Fact]
        public void FirmwareIsUpdatedByVersionOrImageAndErased()
        {
            var framework = Framework(LoggedIn());
            string controller = Target("/controller/Controller1");
            byte[] image = Encoding.ASCII.GetBytes("firmware image 3.0");
            // Adapts a firmware call that takes a FirmwareUpdateCallback into one that returns the
            // code passed to that callback.
            Func<Action<mxSysFramework.FirmwareUpdateCallback>, mxSysErrorCode> change = call => Await<mxSysErrorCode>(done => call((result, u) => done(result)));

            Assert.Equal(mxSysErrorCode.S_OK, change(cb => framework.UpdateFirmwareVersion(controller, false, false, "2.0", cb, null)));
            var byVersion = Poll(framework, controller);
            Assert.Equal(FirmwareUpdateStatus.InstalledNormalOperation, byVersion.State);
            // A single progress report of 50 arrives before completion.
            Assert.Equal(new List<int> { 50 }, byVersion.Progress);
            Assert.Equal("2.0", Properties(framework, controller).Bag.GetProperty<string>(AttributeTagID.FirmwareRevision));

            Assert.Equal(mxSysErrorCode.S_OK, change(cb => framework.UpdateFirmwareImage(controller, true, true, "fw-3.0.bin", image, cb, null)));
            Assert.Equal(FirmwareUpdateStatus.InstalledNormalOperation, Poll(framework, controller).State);
            // The revision stored after an image update is the image's file name without its
            // ".bin" extension.
            Assert.Equal("fw-3.0", Properties(framework, controller).Bag.GetProperty<string>(AttributeTagID.FirmwareRevision));

            Assert.Equal(mxSysErrorCode.S_OK, change(cb => framework.EraseFirmware(controller, false, cb, null)));
            // Polls without a dispatcher, so both paths of Poll are run in this test.
            var erased = Poll(framework, controller, false);
            Assert.Equal(FirmwareUpdateStatus.NoneInstalled, erased.State);
            Assert.Equal(new List<int> { 50 }, erased.Progress);
        }

        [Fact]
        public void FirmwareChangesAreRefused()
        {
            var framework = Framework(LoggedIn());
            Func<Action<mxSysFramework.FirmwareUpdateCallback>, mxSysErrorCode> change = call => Await<mxSysErrorCode>(done => call((result, u) => done(result)));

            Assert.Equal(mxSysErrorCode.E_SYSAPI_FIRMWARE_BAD_VERSION, change(cb => framework.UpdateFirmwareVersion(Target("/controller/Controller1"), false, false, "9.9", cb, null)));
            Assert.Equal(mxSysErrorCode.E_SYSAPI_FIRMWARE_WRONG_ITEM, change(cb => framework.EraseFirmware(Target("/modules/Mod1"), false, cb, null)));
            // An empty image is refused by a thrown SysApiException, not through the callback, so
            // the no-op callback is never needed.
            Assert.Throws<SysApiException>(() => framework.UpdateFirmwareImage(Target("/controller/Controller1"), false, false, "empty.bin", new byte[0], (r, u) => { }, null));
        }

        [Fact]
        public void PermissionsFollowTheSignedInUser()
        {
            var admin = Framework(LoggedIn());
            var operatorFramework = Framework(LoggedIn("operator", "operator"));

            // HasReadPermissions is nullable, so Value fails the test if no answer is present.
            // Write permission depends on the user, while read is granted to both.
            Assert.True(admin.HasReadPermissions.Value);
            Assert.True(admin.HasWritePermissions);
            Assert.True(operatorFramework.HasReadPermissions.Value);
            Assert.False(operatorFramework.HasWritePermissions);
        }

        [Fact]
        public void ErrorsReachTheCallbackAsCodes()
        {
            var loggedOut = Rename(Anonymous(), Target("/modules/Mod1"), "Input", RenameValidationMode.None);
            // FreePort gives a port with nothing listening. Asserted below, the failed connection
            // surfaces as E_SYSAPI_TIMEOUT through the callback rather than as an exception.
            var nowhere = Framework(new NIAuthenticator(new Uri("http://127.0.0.1:" + Stubs.DeviceServer.DeviceServer.FreePort() + "/")));
            var unreachable = Await<mxSysErrorCode>(done => nowhere.SearchForItemNames("http://127.0.0.1", (uris, result, u) => done(result), null));

            Assert.Equal(mxSysErrorCode.E_SYSAPI_URI_UNAUTHORIZED, loggedOut.Result);
            Assert.Equal(mxSysErrorCode.E_SYSAPI_TIMEOUT, unreachable);

            // The host answers with the fixed reply given here, a 404 with an empty body. An
            // encrypted persist against it maps to E_SYSAPI_UNEXPECTED, and the using block
            // disposes the host when the check is done.
            using (var host = new CannedHost("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"))
            {
                var bag = new SysPropertyBag();
                bag.SetProperty(AttributeTagID.ItemURI, host.Uri + "modules/Mod1", false);
                bag.SetProperty(AttributeTagID.SlotNumber, 3);
                var noKey = Persist(Framework(new NIAuthenticator(host.Uri)), bag, false, true);
                Assert.Equal(mxSysErrorCode.E_SYSAPI_UNEXPECTED, noKey.Result);
            }
        }
    }
}
