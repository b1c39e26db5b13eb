namespace POS.Models
{
    using System;
    
    public partial class sysdiagram
    {
        /// <summary>
        /// A row of the database's diagram table.
        /// </summary>
        public string name { get; set; }
        public int principal_id { get; set; }
        public int diagram_id { get; set; }
        public Nullable<int> version { get; set; }
        public byte[] definition { get; set; }
    }
}
