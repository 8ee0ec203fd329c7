/*
 * Checks small pieces of the app's shared libraries in isolation: the MVVM command classes, the
 * helpers that turn a version into the forms used by startup requests, and the XML model that a
 * WebDAV multistatus reply is deserialised into. Each test builds its objects directly, with no
 * server, network or stored state, so these tests don't depend on each other or on the offline
 * tests.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xunit;
using Yandex.App;
using Yandex.App.Startup;
using Yandex.MVVM;

namespace YandexDisk.Tests
{
    public class LibrariesTests
    {
        [Fact]
        public void RelayCommandRunsItsActionAndHonoursCanExecute()
        {
            // Both lambdas capture these locals, so changing enabled after the command is built
            // changes what CanExecute returns. That shows the predicate is asked again on each
            // call and not cached.
            var runs = 0;
            var enabled = false;
            var command = new RelayCommand(() => runs++, () => enabled);
            Assert.False(command.CanExecute(null));
            enabled = true;
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);

            // The count carries on from the untyped command: runs is 1, then "abc" adds 3, giving
            // the 4 asserted below. The predicate needs a length above 1, so "a" is refused.
            var typed = new RelayCommand<string>(s => runs += s.Length, s => s.Length > 1);
            Assert.False(typed.CanExecute("a"));
            // A parameter of the wrong type must throw ArgumentException rather than quietly
            // return false.
            Assert.Throws<ArgumentException>(() => typed.CanExecute(5));
            typed.Execute("abc");
            Assert.Equal(4, runs);
        }

        [Fact]
        public async Task AsyncCommandRunsItsActionAndRaisesOnlyOnChange()
        {
            // The TaskCompletionSource lets the test await the action's result, because Execute on
            // the async command gives the caller nothing to await.
            var done = new TaskCompletionSource<object>();
            var command = new AsyncActionCommand(p => done.SetResult(p));
            var raised = 0;
            command.CanExecuteChanged += (s, e) => raised++;
            // The command starts executable, so SetCanExecute(true) is no change and raises
            // nothing. Only the switch to false raises, which gives a count of 1.
            Assert.True(command.CanExecute(null));
            command.SetCanExecute(true);
            command.SetCanExecute(false);
            Assert.False(command.CanExecute(null));
            Assert.Equal(1, raised);
            command.Execute("x");
            Assert.Equal("x", await done.Task);
        }

        [Fact]
        public void VersionFormsOfStartupRequests()
        {
            // Both cases fit the major number followed by the minor written with two digits: 1.5
            // gives "105" and 2.34 gives "234". Build and revision don't appear.
            Assert.Equal("105", new Version(1, 5, 0, 0).ToStartupString());
            Assert.Equal("234", new Version(2, 34).ToStartupString());
            Assert.Equal(new Version(3, 1, 4, 15), new FakeAssembly("App, Version=3.1.4.15, Culture=neutral").GetVersion());
            Assert.Equal(new Version(0, 0, 0, 0), new FakeAssembly("App").GetVersion());
        }

        /// <summary>
        /// Only FullName is overridden; the version tests rely on GetVersion taking the version
        /// from this name.
        /// </summary>
        class FakeAssembly : Assembly
        {
            readonly string _name;
            public FakeAssembly(string name) { _name = name; }
            public override string FullName { get { return _name; } }
        }

        [Fact]
        public void DavMultistatusDeserialisesIntoRoot()
        {
            // Two responses: a folder with the y: flags and no content type, and a file with size,
            // type, etag and y: ids. The d and y prefixes are bound to their namespaces, so the
            // model's namespace mapping is exercised, not just the element names.
            const string xml = "<d:multistatus xmlns:d='DAV:' xmlns:y='urn:yandex:disk:meta'>"
                + "<d:response><d:href>/disk/Docs/</d:href><d:propstat><d:prop><d:displayname>Docs</d:displayname>"
                + "<d:creationdate>2026-01-02T03:04:05Z</d:creationdate><y:shared>true</y:shared><y:readonly>false</y:readonly></d:prop>"
                + "<d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>"
                + "<d:response><d:href>/disk/Docs/a.txt</d:href><d:propstat><d:prop><d:displayname>a.txt</d:displayname>"
                + "<d:getcontentlength>12</d:getcontentlength><d:getcontenttype>text/plain</d:getcontenttype><d:getetag>0cc175b9c0f1b6a831c399e269772661</d:getetag>"
                + "<y:mpfs_file_id>id1</y:mpfs_file_id><y:public_url>http://pub/a</y:public_url><y:etime>1700000000</y:etime></d:prop>"
                + "<d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response></d:multistatus>";
            // A plain XmlSerializer reads the UTF-8 bytes of the reply.
            var root = (WebDav.Root)new XmlSerializer(typeof(WebDav.Root)).Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            Assert.Equal(2, root.Responses.Count);
            var folder = root.Responses[0].propstat;
            Assert.Equal("/disk/Docs/", root.Responses[0].href);
            Assert.True(folder.prop.shared);
            // An element absent from the reply stays null in the model.
            Assert.Null(folder.prop.getcontenttype);
            Assert.EndsWith("OK", folder.status);
            var file = root.Responses[1].propstat.prop;
            Assert.Equal("a.txt", file.displayname);
            // The content length stays the string "12", while etime is parsed into a double.
            Assert.Equal("12", file.getcontentlength);
            Assert.Equal("id1", file.mpfs_file_id);
            Assert.Equal("http://pub/a", file.public_url);
            Assert.Equal(1700000000d, file.etime);
        }
    }
}
