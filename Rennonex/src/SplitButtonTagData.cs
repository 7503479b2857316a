/*
 * Wraps one string in a value type; assigning Data on a copy leaves the original unchanged.
 */
namespace Rennonex {
    public struct SplitButtonTagData {
        /// <summary>
        /// Null until Data is assigned, as in any default struct.
        /// </summary>
        private string data;
        public string Data {
            get { return data; }
            set { data = value; }
        }
    }
}
