/*
 * Declares an empty abstract base class and eight empty classes deriving from it; none declares
 * any field, property or method.
 */
using System.IO.Ports;

namespace DalsaNex
{
    public abstract class OzItems
    {
    }

    public class DayTank : OzItems
    {

    }

    public class MainTank : OzItems
    {

    }

    public class SupplyPump : OzItems
    {

    }

    public class ReturnPump : OzItems
    {

    }

    public class MBV_MainTank : OzItems
    {

    }

    public class MBV_SIT_ThermoPump : OzItems
    {

    }

    public class ThermoPump : OzItems
    {

    }

    public class Filtration : OzItems
    {

    }
}
