/*
 * One check result with an optional message and detail; nested results let items form a tree.
 */
namespace Melsano.Scanner.Api;

public class ValidationItemModel
{
    public string Type {get;set;} = null!;
    public string? Message {get;set;}
    public string? Detail {get;set;}
    public ValidationResultsModel? InnerValidationResults {get;set;}
}
