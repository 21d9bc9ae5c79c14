/*
 * Holds one item's stock and reorder figures for a warehouse as doubles. The empty constructor
 * leaves the strings null and the numbers zero.
 */
namespace MiracleServiceNotification
{
    public class cInventory
    {
        public string ItemNumber { get; set; }
        public string Description { get; set; }
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public double ReorderPoint { get; set; }
        public double ReorderQuantity { get; set; }
        public double QuantityInStock { get; set; }
        public double POQty { get; set; }
        public string Salesman { get; set; }

        public cInventory()
        {}
            
    }
}
