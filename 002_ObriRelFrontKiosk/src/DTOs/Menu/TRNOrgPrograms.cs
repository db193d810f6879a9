/*
 * Collects the marketing campaigns currently in force into OrgPrograms and keeps the product list
 * in a static field shared by all instances. Only active program infos whose service window
 * contains the current moment are read, and within them only active campaigns whose period
 * contains it. Each such campaign becomes an OrgProgram, and programs with neither conditions nor
 * actions are dropped.
 */
using Get.KioskData.TRNs;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class TRNOrgPrograms
    {
        public readonly List<OrgProgram> OrgPrograms = new List<OrgProgram>();

        /// <summary>
        /// Static, so each construction replaces the list seen everywhere; the parameterless
        /// constructor resets it to an empty list.
        /// </summary>
        public static List<IProduct> AllProducts;

        public TRNOrgPrograms()
        {
            OrgPrograms = new List<OrgProgram>();
            AllProducts = new List<IProduct>();
        }

        public TRNOrgPrograms(List<TRNOrgProgramsInfoBiz> discountsInfo, List<IProduct> products) 
        {
            AllProducts = products;
            // A null bound means open-ended; the comparisons are strict and use local time.
            foreach (TRNOrgProgramsInfoBiz manager in discountsInfo.Where(w => w.IsActive == true && 
             (w.ServiceFrom == null || w.ServiceFrom < DateTime.Now) && 
             (w.ServiceTo == null || w.ServiceTo > DateTime.Now)) )
            {
                // order restarts at 1 for each program info and is taken before empty programs are
                // filtered out, so numbering can have gaps. If the second of three campaigns has
                // no conditions or actions, the kept ones get 1 and 3.
                var order = 1;
                var discountsBySession = manager.MarketingCampaigns
                                .Where(w => w.IsActive == true && 
                                    (w.PeriodFrom == null || w.PeriodFrom < DateTime.Now) && 
                                    (w.PeriodTo == null || w.PeriodTo > DateTime.Now))
                                .Select(inner => new OrgProgram(inner, order++))
                                .Where(w => w.Conditions.Count > 0 || w.Actions.Count > 0)
                                .ToList();
                OrgPrograms.AddRange(discountsBySession);
            }
        }
    }
}
