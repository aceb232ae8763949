// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): src only names the Product type (in purchase
// callbacks that nothing in the stand-in calls). No store exists, so nothing is ever purchased.
namespace UnityEngine.Purchasing
{
    public class Product { }
}
