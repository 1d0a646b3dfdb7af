/*
 * Exercises small helpers: the email validator, the folder existence and write check,
 * Declaration.GetDescription, and the month and quarter date extensions.
 */
using System;
using System.IO;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Extensions;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void EmailValidator_AcceptsOnlyAddressesWithUserAndDomain()
        {
            // An address needs text on both sides of the @: null, empty, no @, nothing after it
            // and nothing before it are all rejected.
            Assert.True(EmailValidator.IsEmailValid("jan.kowalski@firma.pl"));
            Assert.False(EmailValidator.IsEmailValid(null));
            Assert.False(EmailValidator.IsEmailValid(""));
            Assert.False(EmailValidator.IsEmailValid("jan.kowalski"));
            Assert.False(EmailValidator.IsEmailValid("jan.kowalski@"));
            Assert.False(EmailValidator.IsEmailValid("@firma.pl"));
        }

        [Fact]
        public void GetPathCredentials_TellsExistingWritableFolderFromMissingOne()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                // The write check reports an existing temp folder as present and writable, yet
                // leaves no file behind in it.
                var credentials = FileHelper.GetPathCredentials(folder);
                Assert.True(credentials.Exist);
                Assert.True(credentials.Write);
                Assert.Empty(Directory.GetFiles(folder));

                // An existing file is left with its contents unchanged after another write check.
                File.WriteAllText(Path.Combine(folder, "test.txt"), "notatki");
                Assert.True(FileHelper.GetPathCredentials(folder).Write);
                Assert.Equal("notatki", File.ReadAllText(Path.Combine(folder, "test.txt")));

                // A folder that does not exist is reported as neither present nor writable.
                credentials = FileHelper.GetPathCredentials(Path.Combine(folder, "brak"));
                Assert.False(credentials.Exist);
                Assert.False(credentials.Write);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DeclarationDescription_AndMonthBounds()
        {
            var declaration = new Declaration { Id = 7, Name = "VAT-7", Period = new DateTime(2024, 2, 1), ModificationDate = new DateTime(2024, 3, 5), Approved = true, Buffer = false, Correction = true };

            // The description joins the name, the period as year-month, the approval and
            // correction words, the modification date and the Id in parentheses.
            Assert.Equal("VAT-7_2024-02_Zatwierdzona_Korekta(Księgi)2024-03-05(ID:7)", declaration.GetDescription());
            // A leap-year February ends on the 29th, and the first day is the 1st of the same
            // month.
            Assert.Equal(new DateTime(2024, 2, 29), new DateTime(2024, 2, 10).GetLastDayOfMonth());
            Assert.Equal(new DateTime(2024, 2, 1), new DateTime(2024, 2, 10).GetFirstDayOfMonth());
            // December falls in quarter 4.
            Assert.Equal(4, new DateTime(2024, 12, 31).GetQuarter());
        }
    }
}
