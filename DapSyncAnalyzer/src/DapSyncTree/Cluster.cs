/*
 * Keeps a list of Dap objects and a text buffer; Initialize fills the list with 1024 new Daps and
 * passes them to SetDAPArray.
 */
using System.Collections.Generic;
using System.Text;

using LegacyDAP;

namespace DapSyncTree {
    public class Cluster : MCluster {
        private StringBuilder      info;
        private List<Dap>        dapArray = new List<Dap>(1024);
        
        public Cluster() {
            this.info = new StringBuilder();
        }
        
        public List<Dap> DapArray {
            get {
                return this.dapArray;
            }
        }

        public StringBuilder Info {
            get {
                return this.info;
            }
            set {
                this.info = value;
            }
        }

        public void Initialize() {
            IPDect.CommonLibrary.Diag.TraceProgramFlow();
            // Appends rather than resets, so a second call leaves 2048 entries.
            for(int i=0; i<1024; i++) {
                this.dapArray.Add(new Dap());
            }
            // ToArray copies the list, so later additions aren't seen by SetDAPArray.
            this.SetDAPArray(this.dapArray.ToArray());
        }
    }
}
