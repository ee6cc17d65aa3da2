using AutoMapper;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Application.Query
{
    public partial class AutoMapper: Profile
    {
    }
}
