/*
 * Material record extending MaterialProperty with id, optional category, group, code and name;
 * ApplyOut fills it from JSON.
 */
using System.Threading.Tasks;
using Mirodor.Infrastructure.Configuration;

namespace Mirodor.Domain.Task.Models;

public sealed class Material : MaterialProperty
{
    public int Id { get; set; }


    public int? Category { get; set; }

    public string Group { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

}
