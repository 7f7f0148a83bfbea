/*
 * Sync manager for the Kvalitetskontroll integration. It maps the three supported handler types to
 * their handler classes, parses the connection settings XML into InfoSync when a sync starts, and
 * offers the XML serialization the employee handler uses. Handlers read InfoSync, which is only
 * set in SyncStarting.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Fennotor.Common.Utils;
using Fennotor.Interop;
using Fennotor.Interop.UniV3.UserConnections;
using Fennotor.Sync;

namespace Fennotor.Integration.KvalitetsKontroll
{
    public class KKSyncManager : SyncManager
    {
        public ConnectionInfoSync InfoSync { get; protected set; }
        public KKWebServer ServiceRef;

        public KKSyncManager()
        {}

        public KKSyncManager(ISyncSettingProvider syncSettingProvider, IUniClientConnection connection, string connectionInfo) : base (syncSettingProvider, connection, connectionInfo)
        {
            ServiceRef = new KKWebServer();
            // KKDbManager.Connection is static, so this assignment is shared by every KKDbManager,
            // and each handler sets it again.
            KKDbManager.Connection = connection;
            Connection = connection;
            ConnectionInfo = connectionInfo;
        }

        public override int[] GetSupportedSyncHandlerTypes()
        {
            return new int[] {
                     (int) KKSyncHandlerTypes.Employes,
                     (int) KKSyncHandlerTypes.Project,
                     (int) KKSyncHandlerTypes.Deviations};
        }

        public override ISyncHandler GetSyncRegisterHandler (int type)
        {
            switch ((KKSyncHandlerTypes)type)
            {
                case KKSyncHandlerTypes.Employes:
                    return new KKSyncEmployeeHandler(this);

                case KKSyncHandlerTypes.Project:
                    return new KKSyncProjectHandler(this);

                case KKSyncHandlerTypes.Deviations:
                    return new KKSyncDeviationsHandler(this);
            }

            // Any type outside the three cases ends here.
            throw new SyncHandlerTypeNotSupportedException();
        }

        protected override bool SyncStarting()
        {
            // ConnectionInfo must hold XML for ConnectionInfoSync. The credentials, default Varenr
            // and ImportAsTextOrderline flag used by the handlers all come from it.
            InfoSync = SerializeUtils.FromXmlString<ConnectionInfoSync>(ConnectionInfo);

            return true;
        }

        /// <summary>
        /// Serializes item to indented UTF-8 XML and returns the trimmed text; any exception,
        /// including one from a null item, returns null instead.
        /// </summary>
        public string SerializeObjectToXML(object item)
        {
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(item.GetType());
                MemoryStream memStr = new MemoryStream();
                using (XmlTextWriter xmlWriter = new XmlTextWriter(memStr, Encoding.UTF8) { Formatting = Formatting.Indented })
                {
                    xmlSer.Serialize(xmlWriter, item);
                    string xmlString = new UTF8Encoding().GetString(memStr.ToArray());

                    memStr.Dispose();

                    return xmlString.Trim();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true for any argument, so the login checks in the handlers always pass.
        /// </summary>
        public bool SettingsAreCorrect(KKWebServer serviceRef)
        {
                return true;
        }
    }
}
