/*
 * Sets the login user and builds an in-memory server seeded with entities, documents, relations,
 * unread marks and rights. It publishes the server through ServerProvider and registers the six
 * modules under their ids, all before the main form is made. Seed runs once for the OpenOrder
 * table with SubItem entities and once for the Binary table with Part entities, using the same ids
 * and names in both tables.
 */
using System;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using ServerStandIn;

namespace Example
{
    /// <summary>
    /// The start: the login user, the server, the modules and the main form with the document panels of both versions.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// These two user ids decide document ownership in the seed: the login user owns documents
        /// 1 to 4 of each type, and the other user owns document 5.
        /// </summary>
        public const int LoginUserId = 1;
        public const int OtherUserId = 2;

        /// <summary>
        /// Start registers the panel types under these ids, and the panels pass them to their bases
        /// to name the modules they work with.
        /// </summary>
        public const string LogModuleG = "Example.Modules.DocumentLogG";
        public const string ListModuleG = "Example.Modules.DocumentListG";
        public const string LogModuleP = "Example.Modules.DocumentLogP";
        public const string ListModuleP = "Example.Modules.DocumentListP";
        public const string ViewModule = "Example.Modules.View";
        public const string PreviewModule = "Example.Modules.Preview";

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            // Start must run before the form is created, because the panel constructors read the
            // server.
            Start();
            MainForm form = new MainForm();
            // Set before Run so that Copy in the list panels can hand the main form to the copy
            // worker.
            Global.FrmMain = form;
            Application.Run(form);
        }

        /// <summary>
        /// logs the user in on a new server and registers the modules
        /// </summary>
        public static ServerStub Start()
        {
            Global.LoginUserId = LoginUserId;
            ServerStub server = CreateServer();
            // The server is published before the modules are registered, so panels created from
            // them find it.
            ServerProvider.Server = server;

            ModuleInfoCollection modules = ModuleInfoCollection.InstanceOf();
            modules.Add(LogModuleG, typeof(DocumentLogPanelG));
            modules.Add(ListModuleG, typeof(DocumentListPanelG));
            modules.Add(LogModuleP, typeof(DocumentLogPanelP));
            modules.Add(ListModuleP, typeof(DocumentListPanelP));
            modules.Add(ViewModule, typeof(ViewPanel));
            modules.Add(PreviewModule, typeof(PreviewPanel));
            return server;
        }

        /// <summary>
        /// a server with a sale and its sub-items (G), a hardware and its parts (P) and a few documents of each
        /// </summary>
        public static ServerStub CreateServer()
        {
            ServerStub server = new ServerStub();
            server.AddEntity(EntityType.Sale, 1, "Sale 2026-001");
            server.AddEntity(EntityType.SubItem, 2, "Installation");
            server.AddEntity(EntityType.SubItem, 3, "Maintenance");
            server.AddEntity(EntityType.Hardware, 1, "Server rack");
            server.AddEntity(EntityType.Part, 2, "Power supply");
            server.AddEntity(EntityType.Part, 3, "Fan");

            // SubItem 2 and 3 and Part 2 and 3 are the entities Seed relates documents to; Sale 1
            // and Hardware 1 get no relations and serve only as parents.
            Seed(server, ItemType.OpenOrder, EntityType.SubItem);
            Seed(server, ItemType.Binary, EntityType.Part);
            return server;
        }

        private static void Seed(ServerStub server, ItemType itemType, EntityType entityType)
        {
            string[] names = { "Offer.pdf", "Order confirmation.pdf", "Delivery note.pdf", "Invoice.pdf" };
            ItemTable<Document> documents = server.Items<Document>(itemType);
            // The loop reads names[id - 1], so ids run from 1 to 4 for the four names. The day of
            // the month equals the id, so later ids get later timestamps.
            for (int id = 1; id <= names.Length; id++)
                documents.Add(new Document(itemType, id, names[id - 1], new DateTime(2026, 11, id, 9, 30, 0)), LoginUserId);
            documents.Add(new Document(itemType, 5, "Other user's notes.txt", new DateTime(2026, 11, 5)), OtherUserId);

            // Entity 2 relates to documents 1 and 2, and entity 3 to document 3. Documents 4 and 5
            // have no relations, so no entity list shows them.
            server.Insert(new ItemRelation(entityType, 2, itemType, 1, ItemDirection.None));
            server.Insert(new ItemRelation(entityType, 2, itemType, 2, ItemDirection.None));
            server.Insert(new ItemRelation(entityType, 3, itemType, 3, ItemDirection.None));
            // Documents 2 and 3 are unread for the login user and show the Unread mark; the others
            // do not.
            server.MarkNew(itemType, 2, LoginUserId);
            server.MarkNew(itemType, 3, LoginUserId);
            server.Grant(LoginUserId, itemType, AccessRight.CreateItem);
            server.Grant(LoginUserId, itemType, AccessRight.DeleteItem);
        }
    }

    /// <summary>
    /// a document kept by the server
    /// </summary>
    [Serializable]
    public class Document : IGenericItem
    {
        public Document(ItemType itemType, int itemId, string name, DateTime timestamp)
        {
            ItemType = itemType;
            ItemId = itemId;
            BinaryFileFriendlyName = name;
            ItemTimestamp = timestamp;
            // Every document made by this constructor has IsKnown set to true.
            IsKnown = true;
        }

        public int ItemId { get; private set; }
        public string BinaryFileFriendlyName { get; private set; }
        public DateTime ItemTimestamp { get; private set; }
        public bool IsKnown { get; private set; }
        public ItemType ItemType { get; private set; }
    }
}
