// Stand-in for the cSage100c adapter of Sage 100c (its other members are those of cSAGEBusiness), a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using MSSERP;

namespace MSSSage100c
{
    public class cSage100c : MSSSageBusiness.cSAGEBusiness
    {
        public static bool pServicos(DataRow drService, DataRow[] aEquipment, DataRow[] aInterventions, DataTable dtMaterials, DataTable dtMaterialLots, DataRow drSalesman, string sVersion, int iTerminal, ref string sMsg)
        {
            return pRecord("Sage100c", "pServicos", drService, aInterventions, dtMaterialLots, null, ref sMsg);
        }
    }
}
