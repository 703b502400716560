/*
 * Three counts of required GbE connections: hi-res, lo-res and unreserved.
 */
namespace Truck.Model.Configuration
{
    public class RequiredGbeConnection
    {
        public int HiResRequiredGbeConnection { get; set; }
        public int LoResRequiredGbeConnection { get; set; }
        public int UnreservedRequiredGbeConnection { get; set; }
    }

}
