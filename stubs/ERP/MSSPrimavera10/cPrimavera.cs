// Stand-in for the cPrimavera adapter of Primavera v10 (the same members as v9), a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using MSSERP;

namespace MSSPrimavera10
{
    public class cPrimavera : MSSPrimavera9.cPrimavera
    {
    }
}
