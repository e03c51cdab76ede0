/*
 * Declares, inside a static holder class, the enumeration of item-type choices.
 */
namespace EvnoTia.ARScan.Common
{
    public static class Defines
    {
        public enum enumItemType { ALLITEMS, SERVICEORPRODUCTITEM, PRODUCTITEM, PURCHASEITEM, INVENTORIEDITEM }
    }
}
