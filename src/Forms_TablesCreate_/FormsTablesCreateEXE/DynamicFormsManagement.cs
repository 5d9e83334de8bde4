/*
 * Seeds three Azure Table storage tables, forms, formVersionHistory and formVersions, from JSON
 * files in the tool's TableForms folder. AzureStorage builds one table client from the account
 * name and key. It then handles each table in turn: create it if absent, load its file through
 * LoadJson into a RootObject, page through every existing entity, and insert the JSON rows only
 * when the table came back empty. Value is the flat row shape shared by all three files. Each
 * table copies only the properties it stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json.Linq;


namespace FormsTablesCreateEXE
{
   public class DynamicFormsManagement
    {

        /// <summary>
        /// Does nothing unless accountkey is non-empty. The three table blocks run in a fixed order
        /// and share tableClient and the json variable. An exception from parsing the connection
        /// string, creating a table or loading a file stops the tables after it from being handled.
        /// </summary>
        public void AzureStorage(string ToolPath,string accountkey, string accountname)
        {
            if (accountkey != "")
            {
                string json = "";                
                string tableconstr = "DefaultEndpointsProtocol=https;AccountName=" + accountname + ";AccountKey=" + accountkey;
                // When AZURE_TABLE_ENDPOINT is set, its value replaces the table endpoint that
                // would otherwise be built from the account name.
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AZURE_TABLE_ENDPOINT")))
                    tableconstr += ";TableEndpoint=" + Environment.GetEnvironmentVariable("AZURE_TABLE_ENDPOINT");
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(tableconstr);
                CloudTableClient tableClient = storageAccount.CreateCloudTableClient();
                CloudTable table = tableClient.GetTableReference("forms");
                table.CreateIfNotExists();
                // The path is joined with a literal backslash, so ToolPath C:\tool gives
                // C:\tool\TableForms\formsDataTable.json.
                json = ToolPath + @"\TableForms\formsDataTable.json";
                // The file is read before the emptiness check, so it must exist and parse even
                // when the table already holds rows.
                RootObject jsonObjIteams = LoadJson(json);

                TableContinuationToken token = null;
                List<DynamicTableEntity> result = new List<DynamicTableEntity>();

                do
                {

                    // An empty TableQuery matches every entity. Results come back in segments, and
                    // a non-null continuation token means more remain, so the loop keeps
                    // requesting until the token is null.
                    var resultSegment = table.ExecuteQuerySegmented(new TableQuery(), token);
                    token = resultSegment.ContinuationToken;
                    result.AddRange(resultSegment.Results);


                } while (token != null);

                // Seeding happens only into an empty table; a table with even one entity is left
                // untouched, so repeated runs skip it.
                if (result.Count == 0)
                {

            foreach (var t in jsonObjIteams.value)
            {
                
                DynamicTableEntity row = new DynamicTableEntity()
                {
                    PartitionKey = t.PartitionKey,
                    RowKey = t.RowKey,
                };
                IDictionary<string, EntityProperty> dictionary = new Dictionary<string, EntityProperty>();
                dictionary.Add("Name", new EntityProperty(t.Name));
                row.Properties = dictionary;
                // A plain Insert fails when an entity with the same PartitionKey and RowKey
                // exists. The empty catch drops that failure and any other, so with a duplicate
                // key in the JSON the first row is kept and the loop moves on.
                var insertOperation = TableOperation.Insert(row);

                // Execute the insert operation.
                try
                {
                    table.Execute(insertOperation);

                }
                catch (Exception)
                {
                }

            }
            Console.WriteLine("Forms Table Records Creation Ended");

                }

                json = ToolPath + @"\TableForms\formVersionHistoryDataTable.json";
                
                CloudTable table1 = tableClient.GetTableReference("formVersionHistory");
                table1.CreateIfNotExists();
                RootObject jsonObjIteams1 = LoadJson(json);

                TableContinuationToken token1 = null;
                List<DynamicTableEntity> result1 = new List<DynamicTableEntity>();

                do
                {
                    

                    var resultSegment = table1.ExecuteQuerySegmented(new TableQuery(), token1);
                    token1 = resultSegment.ContinuationToken;
                    result1.AddRange(resultSegment.Results);


                } while (token1 != null);

                if (result1.Count == 0)
                {




            foreach (var t in jsonObjIteams1.value)
            {
                
                DynamicTableEntity row = new DynamicTableEntity()
                {
                    PartitionKey = t.PartitionKey,
                    RowKey = t.RowKey,
                };
                IDictionary<string, EntityProperty> dictionary = new Dictionary<string, EntityProperty>();
                // History rows get eight properties, including Operation, which formVersions does
                // not store. Date fields absent from the JSON arrive as DateTime.MinValue and
                // HasBarcode as false, since Value uses non-nullable types.
                dictionary.Add("Operation", new EntityProperty(t.Operation));
                dictionary.Add("FileName", new EntityProperty(t.FileName));
                dictionary.Add("ParameterMappingReference", new EntityProperty(t.ParameterMappingReference));
                dictionary.Add("HasBarcode", new EntityProperty(t.HasBarcode));
                dictionary.Add("Timestamp", new EntityProperty(t.Timestamp));
                dictionary.Add("ActivationDate", new EntityProperty(t.ActivationDate));
                dictionary.Add("ExpirationDate", new EntityProperty(t.ExpirationDate));
                dictionary.Add("EditionDate", new EntityProperty(t.EditionDate));
                row.Properties = dictionary;


                var insertOperation = TableOperation.Insert(row);

                // Execute the insert operation.
                try
                {
                    table1.Execute(insertOperation);
                }
                catch (Exception)
                {
                }

            }
            Console.WriteLine("FormVersionHistory Table Records Creation Ended");
                }


                json = ToolPath + @"\TableForms\formVersionsDataTable.json";
                CloudTable table2 = tableClient.GetTableReference("formVersions");
                table2.CreateIfNotExists();
                RootObject jsonObjIteams2 = LoadJson(json);

                TableContinuationToken token2 = null;
                List<DynamicTableEntity> result2 = new List<DynamicTableEntity>();

                do
                {
                    
                    var resultSegment = table2.ExecuteQuerySegmented(new TableQuery(), token2);
                    token2 = resultSegment.ContinuationToken;
                    result2.AddRange(resultSegment.Results);


                } while (token2 != null);

                if (result2.Count == 0)
                {
            

            // Same pattern as the history table, minus Operation. Because insert failures are
            // swallowed, the completion message prints even if no row was written.
            foreach (var t in jsonObjIteams2.value)
            {
                
                DynamicTableEntity row = new DynamicTableEntity()
                {
                    PartitionKey = t.PartitionKey,
                    RowKey = t.RowKey,
                };
                IDictionary<string, EntityProperty> dictionary = new Dictionary<string, EntityProperty>();
                dictionary.Add("FileName", new EntityProperty(t.FileName));
                dictionary.Add("ParameterMappingReference", new EntityProperty(t.ParameterMappingReference));
                dictionary.Add("HasBarcode", new EntityProperty(t.HasBarcode));
                dictionary.Add("Timestamp", new EntityProperty(t.Timestamp));
                dictionary.Add("ActivationDate", new EntityProperty(t.ActivationDate));
                dictionary.Add("ExpirationDate", new EntityProperty(t.ExpirationDate));
                dictionary.Add("EditionDate", new EntityProperty(t.EditionDate));
                row.Properties = dictionary;


                var insertOperation = TableOperation.Insert(row);

                // Execute the insert operation.
                try
                {

                    table2.Execute(insertOperation);

                }
                catch (Exception)
                {
                }
                
            }
            Console.WriteLine("FormVersions Table Records are Created");
                }
            }
        }

        //to load the json file into c# object
        public RootObject LoadJson(string path)
        {
            RootObject tableObject;
            // The whole file is read into memory, and the reader is disposed when the using block
            // ends; a missing file throws from the StreamReader constructor.
            using (StreamReader r = new StreamReader(path))
            {
                string json = r.ReadToEnd();

                // Expects a top-level object holding a value array; properties missing from an
                // item keep their type defaults.
                tableObject = JsonConvert.DeserializeObject<RootObject>(json);
            }
            return tableObject;
        }

    }

    /// <summary>
    /// One row from any of the three JSON files; each table copies its own subset of these
    /// properties.
    /// </summary>
    public class Value
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
        public DateTime ActivationDate { get; set; }
        public DateTime EditionDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string FileName { get; set; }
        public Boolean HasBarcode { get; set; }
        public string Operation { get; set; }
        

        public string ParameterMappingReference { get; set; }
    }

    public class RootObject
    {
        /// <summary>
        /// Bound to the file's top-level value array; if the file has no such key, the list stays
        /// null.
        /// </summary>
        public List<Value> value { get; set; }
    }
}
