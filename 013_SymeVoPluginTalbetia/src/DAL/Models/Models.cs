/*
 * Entity rows for the SQLite store. OrderToCounterparty links a front order to a counterparty id
 * until the order closes with payment. ScannedCard records each bracelet track read for an order,
 * with its local scan time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace SymeVo.Plugin.Talbetia.DAL.Models
{
    public class OrderToCounterparty
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { set; get; }
        public Guid OrderId { set; get; }
        public string CounterpartyId { set; get; }
    }

    public class ScannedCard
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { set; get; }
        public Guid OrderId { set; get; }
        public string BracletTrack { get; set; }
        public DateTime ScanDateLocal { get; set; }
    }
}
