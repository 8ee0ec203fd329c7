/*
 * Builds WebDAV PROPFIND request bodies and sends them to the disk's root URI to fetch item
 * properties. Each sending method gets a client from BWebDav and posts the XML from one of the two
 * body builders with the X-Yandex-Multiple header. It then deserializes the reply into Root with
 * DTDs prohibited and lets Root build the result. GetNetFile queries one path and builds a NetFile
 * under a given parent. GetGroupListOfItems queries many paths plus the disk root in one request
 * and builds grouped collections. Both return null on a non-success status or on any exception, so
 * callers cannot tell failure kinds apart.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Windows.Web.Http;
using WebDav;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Utils;
using System.Xml;
using Yandex.Disk.WP.Models;

namespace Yandex.Disk.WP.AlriRia
{
    public static class WebDavUtils
    {
        #region Methods for PROPFIND

        /// <summary>
        /// Sends one PROPFIND for all items plus the disk root and returns grouped results, or null
        /// on a non-success status or a failed send; cancelling the token aborts the send.
        /// </summary>
        public static async Task<ObservableCollection<GroupedOC>> GetGroupListOfItems(IEnumerable<NetFile> items, CancellationTokenSource cts)
        {
            var webD = BWebDav.CreateHttpClientE();
            var requestPropfind = new HttpRequestMessage();
            // PROPFIND is not a built-in HttpMethod, so it is made from its name; the request
            // targets the root URI, and the body names the resources to query.
            requestPropfind.RequestUri = BWebDav.GetUri("/", true);
            requestPropfind.Method = new HttpMethod("PROPFIND");
            HttpResponseMessage response;
            var data = GetGroupPropfindData(items).ToString();
            requestPropfind.Content = new HttpStringContent(data);

            // Matches the body's multiple element; it is added to this client's default headers,
            // so it goes out with this request.
            webD.DefaultRequestHeaders.Add("X-Yandex-Multiple", "Y");

            try
            {
                // AsTask(cts.Token) lets cancellation abort the send; the resulting
                // OperationCanceledException is caught below and becomes null.
                response = await webD.SendRequestAsync(requestPropfind).AsTask(cts.Token);

                // Disposes the response on every path, including the return of null for a
                // non-success status.
                using (response)
                {
                    if (response != null && response.IsSuccessStatusCode)
                        using (var stream = (await response.Content.ReadAsBufferAsync()).AsStream())
                        {
                            var xmlSerializer = new XmlSerializer(typeof(Root));
                            // With DTDs prohibited, a reply containing one throws, and the catch
                            // turns that into null.
                            var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
                            var root = (Root)xmlSerializer.Deserialize(reader);
                            // The reply also covers the disk root, since the group body always
                            // asks for it first.
                            return root.CreateGroupedOCFromGroupPropfind();
                        }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                // Network errors, cancellation and malformed XML all give the same null as a
                // non-success status.
                return null;
            }
        }

        /// <summary>
        /// Builds a PROPFIND body for one path: all properties plus getetag and mpfs_file_id, with
        /// a single resource under /disk. For fullPath "/Photos/a.jpg" the resource path is
        /// "/disk/Photos/a.jpg", so fullPath should start with a slash.
        /// </summary>
        public static StringBuilder GetPropfindData(string fullPath)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("propfind", "DAV:");
                writer.WriteStartElement("allprop", "DAV:");
                writer.WriteEndElement();
                writer.WriteStartElement("include", "DAV:");
                writer.WriteStartElement("getetag", "DAV:");
                writer.WriteEndElement();
                writer.WriteStartElement("mpfs_file_id", "urn:yandex:disk:meta");
                writer.WriteEndElement();
                writer.WriteEndElement();
                // Unlike propfind, the multiple element has no namespace; it holds the resources
                // the server reports on.
                writer.WriteStartElement("multiple");

                writer.WriteStartElement("resource");
                writer.WriteAttributeString("path", "/disk" + fullPath);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            // Returned after the using block, because disposing the writer flushes the last
            // elements into sb.
            return sb;
        }

        /// <summary>
        /// Same send path as the group query, but with no cancellation and the single-resource
        /// body; the reply becomes one NetFile, or null on failure.
        /// </summary>
        public static async Task<NetFile> GetNetFile(string fullpath, NetFile parent)
        {
            var webD = BWebDav.CreateHttpClientE();
            var requestPropfind = new HttpRequestMessage();
            requestPropfind.RequestUri = BWebDav.GetUri("/", true);
            requestPropfind.Method = new HttpMethod("PROPFIND");
            HttpResponseMessage response;

            var data = GetPropfindData(fullpath).ToString();
            requestPropfind.Content = new HttpStringContent(data);

            webD.DefaultRequestHeaders.Add("X-Yandex-Multiple", "Y");

            try
            {
                response = await webD.SendRequestAsync(requestPropfind);

                using (response)
                {
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        using (var stream = (await response.Content.ReadAsBufferAsync()).AsStream())
                        {
                            var xmlSerializer = new XmlSerializer(typeof(Root));
                            var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
                            var root = (Root)xmlSerializer.Deserialize(reader);
                            // Root builds the NetFile from the reply and is handed parent for it.
                            return root.CreateFile(parent);
                        }
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the group PROPFIND body, which also asks for public_url. It lists the /disk root
        /// first, then each item's FullPath under /disk in enumeration order. An empty list yields
        /// a body with only the root resource.
        /// </summary>
        public static StringBuilder GetGroupPropfindData(IEnumerable<NetFile> list)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("propfind", "DAV:");
                writer.WriteStartElement("allprop", "DAV:");
                writer.WriteEndElement();
                writer.WriteStartElement("include", "DAV:");
                writer.WriteStartElement("getetag", "DAV:");
                writer.WriteEndElement();
                writer.WriteStartElement("public_url", "urn:yandex:disk:meta");
                writer.WriteEndElement();
                writer.WriteStartElement("mpfs_file_id", "urn:yandex:disk:meta");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("multiple");

                writer.WriteStartElement("resource");
                writer.WriteAttributeString("path", "/disk");
                writer.WriteEndElement();
                foreach (var element in list)
                {
                    // Each item adds its own resource, so duplicates in the list are written
                    // twice.
                    writer.WriteStartElement("resource");
                    var fullPath = element.FullPath;
                    writer.WriteAttributeString("path", "/disk" + fullPath);
                    writer.WriteEndElement();
                }
                // Closes multiple; WriteEndDocument then closes propfind.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return sb;
        }

        #endregion
    }
}
