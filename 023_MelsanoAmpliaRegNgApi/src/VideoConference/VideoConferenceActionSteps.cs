namespace Melsano.AmpliaRegNg.Api.VideoConference
{
}
