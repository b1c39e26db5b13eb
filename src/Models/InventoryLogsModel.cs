/*
 * Holds one inventory entry as a plain object with no database mapping of its own. Several names
 * match inventroyLog columns (productID, priceID, producerID, classType, brgyCode), while stocks
 * and producePacks match product and ProductPrice instead.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure;

namespace POS.Models
{
    public class InventoryLogsModel
    {
        public string productID { get; set; }
        public decimal stocks { get; set; }
        public decimal amount { get; set; }
        public string description { get; set; }
        public string producerID { get; set; }
        public string producerName { get; set; }
        public string cityMunicipality { get; set; }
        public string barangay { get; set; }
        public string classType { get; set; }
        public DateTime logDate { get; set; }
        public string priceID { get; set; }
        public decimal producePacks { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the entity column, so an unset code reads as 0.
        /// </summary>
        public int brgyCode { get; set; }

    }
}
