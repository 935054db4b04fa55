/*
 * Plain data holder that pairs a data type name and two integer keys with a byte payload. It does
 * no validation or copying.
 */
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Model
{
    class ConfigurationData
    {
        /// <summary>
        /// Null until set; any string is accepted.
        /// </summary>
        private string dataType;

        public string DataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return dataType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.dataType = value;
            }
        }

        /// <summary>
        /// Defaults to 0 until set. Key1 and Key2 are stored independently and are not checked
        /// against each other.
        /// </summary>
        private int key1;

        public int Key1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return key1;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.key1 = value;
            }
        }

        private int key2;

        public int Key2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return key2;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.key2 = value;
            }
        }

        /// <summary>
        /// The array is stored and returned by reference, so a caller that changes its contents
        /// changes what this holder returns.
        /// </summary>
        private byte[] data;

        public byte[] Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return data;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.data = value;
            }
        }
    }
}
