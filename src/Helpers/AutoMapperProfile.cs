/*
 * Registers AutoMapper maps between model entities and their DTOs, with no logic beyond the map
 * definitions. List DTOs are filled from entities, and add or edit DTOs are copied onto entities.
 * Members map by matching names, except where ForMember pairs members whose names differ.
 */
using AutoMapper;

namespace Backend.Helpers
{
    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            CreateMap<Models.UserDTO.AddUser, Models.User>();
            CreateMap<Models.UserDTO.EditUser, Models.User>();
            CreateMap<Models.User, Models.UserDTO.EditUser>();

            CreateMap<Models.Service, Models.ServiceDTO.ServiceList>();
            CreateMap<Models.ServiceDTO.EditService, Models.Service>();

            CreateMap<Models.ServiceTest, Models.ServiceTestDTO.ServiceTestList>();
            CreateMap<Models.ServiceTestDTO.AddServiceTest, Models.ServiceTest>();
            CreateMap<Models.ServiceTestDTO.EditServiceTest, Models.ServiceTest>();

            CreateMap<Models.ScenarioTest, Models.ScenarioTestDTO.ScenarioTestList>();
            CreateMap<Models.ScenarioTestDTO.EditScenarioTest, Models.ScenarioTest>();

            CreateMap<Models.OperationalReadinessTest, Models.OperationalReadinessTestDTO.OperationalReadinessTestList > ();
            CreateMap<Models.OperationalReadinessTestDTO.EditOperationalReadinessTest, Models.OperationalReadinessTest>();

            CreateMap<Models.Tuning, Models.TuningDTO.TuningList>();
            CreateMap<Models.TuningDTO.AddTuning, Models.Tuning>();
            // Jira_Key on the edit DTO and JiraKey on the entity differ in name, so without this
            // rule the key would not be copied.
            CreateMap<Models.TuningDTO.EditTuning, Models.Tuning>().ForMember(d => d.JiraKey, o => o.MapFrom(s => s.Jira_Key));

            CreateMap<Models.Defect, Models.DefectDTO.DefectList>();
            CreateMap<Models.DefectDTO.AddDefect, Models.Defect>();
            // The underscore in the entity's Test_Id breaks name matching, so TestId on the DTO is
            // routed to it here.
            CreateMap<Models.DefectDTO.EditDefect, Models.Defect>().ForMember(d => d.Test_Id, o => o.MapFrom(s => s.TestId));

            CreateMap<Models.EditRestBuilder, Models.RestBuilder>();

            CreateMap<Models.Test, Models.TestDTO.TestList>();
            CreateMap<Models.TestDTO.EditTest, Models.Test>();
            // EditServiceTest also maps onto Test, so the same DTO can be applied to either
            // entity.
            CreateMap<Models.ServiceTestDTO.EditServiceTest, Models.Test>();

            // This identity map lets one SubTest instance be copied onto another.
            CreateMap<Models.SubTest, Models.SubTest>();
            CreateMap<Models.SubTestDTO.RegisterSubTest, Models.SubTest>();
            CreateMap<Models.SubTestDTO.EditSubTest, Models.SubTest>();

            CreateMap<Models.SubTestDTO.AddLoadGenerator, Models.SubTestDTO.LoadGenerator>();
        }
    }
}
