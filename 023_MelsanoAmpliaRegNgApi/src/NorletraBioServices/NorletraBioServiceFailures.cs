namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
}
