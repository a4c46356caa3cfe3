namespace Melsano.PgccService.QuemMeViu
{
    /// <summary>Types of subjects</summary>
    public enum SubjectsTypes
    {
        /// <summary>Individual</summary>
        Individual = 1
    }
}
