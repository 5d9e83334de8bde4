/*
 * Runs the console program end to end by feeding it an account key and name through redirected
 * console input, then reads the resulting table rows back through the test's own client. Each test
 * starts with the three tables deleted and checks the program's printed messages and stored rows.
 * The tests cover an empty key, a fresh import into all three tables, and a second run over a
 * table that still has rows.
 */
using System;
using System.IO;
using System.Linq;
using FormsTablesCreateEXE;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;

namespace FormsTablesCreateEXE.Tests
{
    // Runs against Azurite (started by stubs/with-azurite), so the tests of this class run in turn.
    public class AzureStorageTests
    {
        /// <summary>
        /// The key and name are typed into the program as its first and second input lines, and
        /// they also build the test's own client, so both sides use the same account.
        /// </summary>
        const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        const string Name = "devstoreaccount1";

        /// <summary>
        /// The table endpoint comes from AZURE_TABLE_ENDPOINT, so the client reaches whichever
        /// emulator instance the environment points to.
        /// </summary>
        readonly CloudTableClient tableClient = CloudStorageAccount.Parse("DefaultEndpointsProtocol=https;AccountName=" + Name
            + ";AccountKey=" + Key + ";TableEndpoint=" + Environment.GetEnvironmentVariable("AZURE_TABLE_ENDPOINT")).CreateCloudTableClient();

        public AzureStorageTests()
        {
            // xUnit builds a new instance for every test, so this deletion runs before each one;
            // DeleteIfExists also works when a table is absent.
            foreach (var name in new[] { "forms", "formVersionHistory", "formVersions" })
                tableClient.GetTableReference(name).DeleteIfExists();
        }

        /// <summary>
        /// Console input and output are process-wide, so both are restored in finally even when the
        /// program throws; otherwise later tests would write into this StringWriter.
        /// </summary>
        static string RunProgram(string input)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                // The entry point is static, so the target is null, and it gets an empty argument
                // array.
                typeof(DynamicFormsManagement).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        DynamicTableEntity[] Rows(string table)
        {
            // An empty TableQuery has no filter, so every entity in the table comes back.
            return tableClient.GetTableReference(table).ExecuteQuery(new TableQuery()).ToArray();
        }

        [Fact]
        public void EmptyKeyPrintsMessageAndCreatesNoTable()
        {
            // The leading "\n" supplies an empty key line before the account name.
            string output = RunProgram("\n" + Name + "\n");

            Assert.Contains("Please Enter the storagekey and azurestoragename values", output);
            Assert.False(tableClient.GetTableReference("forms").Exists());
        }

        [Fact]
        public void FillsTheThreeTablesFromTheirFiles()
        {
            string output = RunProgram(Key + "\n" + Name + "\n");

            Assert.Contains("Forms Table Records Creation Ended", output);
            Assert.Contains("FormVersionHistory Table Records Creation Ended", output);
            Assert.Contains("FormVersions Table Records are Created", output);

            var forms = Rows("forms");
            Assert.Equal(2, forms.Length);
            Assert.Equal("Vehicle Registration", forms.Single(r => r.RowKey == "F100").Properties["Name"].StringValue);

            var history = Rows("formVersionHistory");
            Assert.Equal(3, history.Length);
            // History and version rows use the form id as PartitionKey and the version number as
            // RowKey, so F100's first version is ("F100", "1").
            var created = history.Single(r => r.PartitionKey == "F100" && r.RowKey == "1").Properties;
            Assert.Equal("Created", created["Operation"].StringValue);
            Assert.Equal("F100_v1.pdf", created["FileName"].StringValue);
            Assert.Equal("F100_v1_map.json", created["ParameterMappingReference"].StringValue);
            Assert.True(created["HasBarcode"].BooleanValue);
            Assert.Equal(new DateTime(2020, 2, 1), created["ActivationDate"].DateTime);
            Assert.Equal(new DateTime(2030, 12, 31), created["ExpirationDate"].DateTime);
            Assert.Equal(new DateTime(2020, 1, 10), created["EditionDate"].DateTime);

            var versions = Rows("formVersions");
            Assert.Equal(3, versions.Length);
            var second = versions.Single(r => r.PartitionKey == "F100" && r.RowKey == "2").Properties;
            Assert.Equal("F100_v2.pdf", second["FileName"].StringValue);
            Assert.Equal("F100_v2_map.json", second["ParameterMappingReference"].StringValue);
            Assert.False(second["HasBarcode"].BooleanValue);
            Assert.Equal(new DateTime(2022, 6, 1), second["ActivationDate"].DateTime);
            Assert.Equal(new DateTime(2032, 12, 31), second["ExpirationDate"].DateTime);
            Assert.Equal(new DateTime(2022, 5, 15), second["EditionDate"].DateTime);
        }

        [Fact]
        public void SecondRunLeavesTableWithRowsUnchanged()
        {
            RunProgram(Key + "\n" + Name + "\n");
            CloudTable forms = tableClient.GetTableReference("forms");
            // Leaves forms holding only F200 before the second run.
            forms.Execute(TableOperation.Delete(Rows("forms").Single(r => r.RowKey == "F100")));

            RunProgram(Key + "\n" + Name + "\n");

            // F100 is not recreated, so the program skips a table that already has rows rather
            // than adding to it.
            Assert.Equal(new[] { "F200" }, Rows("forms").Select(r => r.RowKey));
        }
    }
}
