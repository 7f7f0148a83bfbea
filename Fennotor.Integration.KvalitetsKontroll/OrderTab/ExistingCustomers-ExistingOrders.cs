/*
 * Two static classes each hold one settable, process-wide list of integers, one for customers and
 * one for orders, and both lists stay null until code assigns them.
 */
using System.Collections.Generic;

namespace Fennotor.Integration.KvalitetsKontroll.OrderTab
{
    public static class ExistingCustomers
    {
        public static IList<int> Customers { get; set; }
    }
    public static class ExistingOrders
    {
        public static IList<int> Orders { get; set; }
    }
}
