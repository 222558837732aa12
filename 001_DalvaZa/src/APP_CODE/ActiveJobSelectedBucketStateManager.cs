/*
 * Holds a job name string and an integer record number as freely settable state.
 */
namespace DalvaZa.APP_CODE
{
    class ActiveJobSelectedBucketStateManager
    {
        /// <summary>
        /// Starts empty, not null.
        /// </summary>
        private string activeJob = string.Empty;
        private int recno;

        public string ActiveJob {
            get { return activeJob; }
            set { activeJob = value; }
        }
        public int Recno {
            get { return recno; }
            set { recno = value; }
        }


    }
}
