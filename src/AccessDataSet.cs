/*
 * Creates an empty DataSet whose DataSetName is the given procedure name, ready to fill and upload
 * to the server.
 */
using System.Data;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 上传到服务器的数据集。
    /// </summary>
    public class AccessDataSet
    {
        /// <summary>
        /// 创建上传的数据集，其名称是服务器上要执行的过程名。
        /// </summary>
        public DataSet CreatInDataSet(string sProcedureName)
        {
            return new DataSet(sProcedureName);
        }
    }
}
