/*
 * Registers AutoMapper mappings in both directions between AuditDbPackages and
 * AuditDbPackageStorage, so each converts into the other.
 */
using AutoMapper;
using ESDC.TaxCoreApi.models;
using static ESDC.helpers.Utility;

namespace TELVANOR
{
    public class UserProfile : Profile
    {
        public UserProfile()
        {
            CreateMap<AuditDbPackages, AuditDbPackageStorage>();
            CreateMap<AuditDbPackageStorage, AuditDbPackages>();
        }
    }
}
