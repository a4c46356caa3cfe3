/*
 * Groups passed checks, errors and warnings; validity depends on errors alone.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Scanner.Api;

public class ValidationResultsModel
{
    public List<ValidationItemModel> PassedChecks {get;set;} = null!;
    public List<ValidationItemModel> Errors {get;set;} = null!;
    public List<ValidationItemModel> Warnings {get;set;} = null!;

    /// <summary>
    /// One warning and zero errors give true; Any throws if Errors is null.
    /// </summary>
    public bool IsValid => !this.Errors.Any();
}
