/*
 * Holds a statement string together with an isL2R flag; both are set once in the constructor and
 * only read afterwards.
 */
namespace DeviceSync.PimSync
{
    class Stmt
    {
        private string mStmt;
        private bool mIsL2R;

        public Stmt(string stmt, bool isL2R)
        {
            mStmt = stmt;
            mIsL2R = isL2R;
        }

        public bool IsL2R()
        {
            return mIsL2R;
        }

        public string GetStmt()
        {
            return mStmt;
        }
    }
}
