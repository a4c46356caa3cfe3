/*
 * Three flavours numbered 0 to 2; an unset value means Default.
 */
namespace Melsano.TelreTo.Api
{
	public enum Flavours
	{
		Default = 0,
		Rib = 1,
		Privetra = 2
	}
}
