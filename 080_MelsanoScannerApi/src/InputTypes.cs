/*
 * Input modes numbered from 0, so an unset InputTypes field means Scan.
 */
namespace Melsano.Scanner.Api;

public enum InputTypes
{
    Scan = 0,
    FileUpload = 1,
    ScanOrFileUpload = 2
}
