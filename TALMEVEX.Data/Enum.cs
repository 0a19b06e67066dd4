/*
 * Holds the RemnState enumeration, nested inside an otherwise empty class.
 */
using System;

namespace TALMEVEX.Data
{
    public class Enum
    {
        public Enum()
        {
        }


        public enum RemnState
        {
            ND,
            Selected
        }
    }
}
