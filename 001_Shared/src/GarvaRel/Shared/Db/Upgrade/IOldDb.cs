/*
 * Describes an older database for upgrade: ShouldUpgrade, LoadDb and UpgradeFinished drive the
 * process, while the properties expose its organizations, emails, events, categories, Udid,
 * PssPublicKey and PssUrl.
 */
using System;
using System.Collections.Generic;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Db.Upgrade
{
    public interface IOldDb
    {
       List<Organization> Organizations { get; }

        List<VerifiedEmail> VerifiedEmails { get;  }

        Organization ActiveOrganization { get;  }

        DateTime ConnectedTime { get;  }

        List<PublishEvent> PublishEvents { get; }

        List<TrackingEvent> TrackingEvents { get;  }

        List<EventCategory> Categories { get;  }

        List<EmergencyEvent> EmergencyEvents { get;  }

        string Udid { get;  }

        string PssPublicKey { get; }

        string PssUrl { get;  }

        void UpgradeFinished();

        bool ShouldUpgrade();

        void LoadDb();
    }
}
