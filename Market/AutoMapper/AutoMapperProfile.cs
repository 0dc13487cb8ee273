/*
 * Configures how product create and update requests become Product entities. Members with matching
 * names are copied, while the identifier, stock amount and deletion flag are never taken from a
 * request.
 */
using AutoMapper;
using Mivivia.Market.Market.Controllers.DTO;
using Mivivia.Market.Market.Models;

namespace Mivivia.Market.Market.AutoMapper
{
    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            // The ignored members keep whatever value the destination already has, so a request
            // body cannot set them.
            CreateMap<ProductCreateRequest, Product>()
                .ForMember(entity => entity.Id, opt => opt.Ignore())
                .ForMember(entity => entity.Amount, opt => opt.Ignore())
                .ForMember(entity => entity.IsDeleted, opt => opt.Ignore());
            CreateMap<ProductUpdateRequest, Product>()
                .ForMember(entity => entity.Id, opt => opt.Ignore())
                .ForMember(entity => entity.Amount, opt => opt.Ignore())
                .ForMember(entity => entity.IsDeleted, opt => opt.Ignore());
        }
    }
}
