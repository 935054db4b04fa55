/*
 * Plain record of one search in progress: a time, the search text, and a cancellation source that
 * belongs to it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace NoahDatabaseCoreCloud.Model
{
    class OngoingSearch
    {
        /// <summary>
        /// DateTime.MinValue until set; the setter does not enforce any DateTimeKind.
        /// </summary>
        private DateTime dateTime;

        public DateTime DateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return dateTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.dateTime = value;
            }
        }

        private string searchString;

        public string SearchString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return searchString;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.searchString = value;
            }
        }

        /// <summary>
        /// The holder never creates, cancels or disposes this source. Whoever assigns it stays
        /// responsible for its lifetime.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public CancellationTokenSource CancellationTokenSource
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return cancellationTokenSource;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.cancellationTokenSource = value;
            }
        }
    }
}
