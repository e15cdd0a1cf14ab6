/*
 * Decides whether two scan head product types can stand in for each other. Identical types always
 * match; otherwise both must be in the same list, camera-driven or laser-driven. A type in neither
 * list matches only itself, so JS50WX is compatible with JS50MX but not with JS50X6B20.
 */
using System.Collections.Generic;
using System.Linq;
using JoeScan.Pinchot;

namespace ScanSystemBuilder
{

    public static class ProductHelper
    {
        private static List<ProductType> CameraDriven = new ()
        {
            ProductType.JS50WX,
            ProductType.JS50WSC,
            ProductType.JS50MX,
        };

        private static List<ProductType> LaserDriven = new ()
        {
            ProductType.JS50X6B20,
            ProductType.JS50X6B30,
            ProductType.JS50Z820,
            ProductType.JS50Z830
        };

        public static bool CompatibleWith(this ProductType a, ProductType b)
        {
            if (a == b) return true;
            if (CameraDriven.Contains(a) && CameraDriven.Contains(b)) return true;
            if (LaserDriven.Contains(a) && LaserDriven.Contains(b)) return true;
            return false;
        }
    }
}
