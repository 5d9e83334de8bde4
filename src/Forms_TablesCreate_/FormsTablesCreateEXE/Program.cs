/*
 * Asks for the storage key and account name and, when both are entered, seeds the tables from the
 * TableForms folder next to the executable.
 */
using System;
using System.IO;

namespace FormsTablesCreateEXE
{
    class Program
    {
        static void Main(string[] args)
        {
            DynamicFormsManagement dfm = new DynamicFormsManagement();
            string toolPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Removing \Debug turns bin\Debug into bin, so TableForms is looked up one level above
            // a Debug build's output.
            toolPath = toolPath.Replace("\\Debug", "");

            Console.WriteLine("Please enter the storage Key : ");
            string storagekey = Console.ReadLine();

            Console.WriteLine("Please enter the storage Name : ");
            string storagename = Console.ReadLine();

            if (toolPath != string.Empty && storagekey != string.Empty && storagename != string.Empty)
                dfm.AzureStorage(toolPath, storagekey, storagename);
            else
                Console.WriteLine("Please Enter the storagekey and azurestoragename values");
        }
    }
}
