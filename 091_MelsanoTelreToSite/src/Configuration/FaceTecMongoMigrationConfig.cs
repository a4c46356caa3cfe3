/*
 * Settings for migrating FaceTec data in MongoDB, extending the Mongo connection settings with
 * flags, a subscription, loader paging and pacing values. By default both migration modes are on,
 * loads use buckets of 1000 with a 15-minute margin, and 16 subjects run concurrently.
 */
using System;

namespace Melsano.TelreTo.Site.Configuration
{
    public class FaceTecMongoMigrationConfig : MongoConfig
    {
        public bool Disabled { get; set; }
        
        public Guid SubscriptionId { get; set; }
        
        public string SessionLoaderObjectIdLimit { get; set; }
        
        public bool MigrateBySessions { get; set; } = true;
        
        public bool MigrateSubjects { get; set; } = true;
        
        public int SessionLoaderBucketSize { get; set; } = 1000;
        
        public TimeSpan SessionLoaderObjectIdSafetyMargin { get; set; } = TimeSpan.FromMinutes(15);
        
        public int SubjectsToMigrateConcurrently { get; set; } = 16;
        
        public TimeSpan DelayBetweenMigrations { get; set; } = TimeSpan.Zero;
        
        public TimeSpan DelayBetweenLoads { get; set; } = TimeSpan.FromMilliseconds(10);
    }
}
