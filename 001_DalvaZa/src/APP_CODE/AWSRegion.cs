/*
 * Plain data holder for one AWS region: three string fields, each read and written through a
 * property with no checks.
 */
namespace DalvaZa.APP_CODE
{
    class AWSRegion
    {
        /// <summary>
        /// Unset fields stay null.
        /// </summary>
        private string regionName, region, locationConstraint;

        public string RegionName
        {
            get { return regionName; }
            set { regionName = value; }
        }
        public string Region
        {
            get { return region; }
            set { region = value; }
        }
        public string LocationConstraint
        {
            get { return locationConstraint; }
            set { locationConstraint = value; }
        }
    }


    }
