using System;
using System.Collections.Generic;
using System.IO;
using SOLRIFENEndpoints;
using SystemTray.HelperClasses;
using Xunit;

namespace SOLRIFEN.Tests
{
    public class SystemTrayTests
    {
        private static string NewUserFolder()
        {
            // MainModel creates the user's folder when its UserId is set; MainModel itself cannot
            // be constructed under Mono (its grid rows hold WPF image types).
            string user = "tray-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(UserPreferencesFile.UserApplicationDataPath, user));
            return user;
        }

        private static SOLRIFENDocument Doc(string id, string name) => new SOLRIFENDocument
        {
            Id = id, Name = name, ParentId = "f1", ParentType = "folders", Type = "docx", Size = 1536,
            ModifiedDate = new DateTime(2026, 3, 4, 5, 6, 7), RemotePath = "|firmdocuments|/Ledgers",
            LocalFile = "/tmp/" + name, PostLockEnable = true
        };

        [Fact]
        public void ContentHandlerKeepsAUsersDocumentListAcrossAWriteAndARead()
        {
            string user = NewUserFolder();
            SOLRIFENContentHandler.SetFilename(user);
            SOLRIFENContentHandler.WriteList(new List<SOLRIFENDocument> { Doc("d1", "Calleria ledger.docx") });

            var read = Assert.Single(SOLRIFENContentHandler.ReadList());
            Assert.Equal(("d1", "Calleria ledger.docx", "f1", "folders", 1536L, true), (read.Id, read.Name, read.ParentId, read.ParentType, read.Size, read.PostLockEnable));
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), read.ModifiedDate);
            Assert.Equal("Firm Documents/Ledgers", read.RemoteDisplayPath);
        }

        [Fact]
        public void ContentHandlerStartsANewUserEmptyAndKeepsTheFirstUsersListWhenSwitchingBack()
        {
            string first = NewUserFolder(), second = NewUserFolder();
            SOLRIFENContentHandler.SetFilename(first);
            SOLRIFENContentHandler.WriteList(new List<SOLRIFENDocument> { Doc("d1", "a.docx") });

            SOLRIFENContentHandler.SetFilename(second);
            Assert.Empty(SOLRIFENContentHandler.ReadList());

            SOLRIFENContentHandler.SetFilename(first);
            Assert.Equal("d1", Assert.Single(SOLRIFENContentHandler.ReadList()).Id);
        }
    }
}
