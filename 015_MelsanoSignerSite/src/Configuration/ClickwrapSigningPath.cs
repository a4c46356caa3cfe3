/*
 * Two clickwrap signing paths, Electronic 0 and Certificate 1.
 */
namespace Melsano.Signer.Site.Configuration;
public enum ClickwrapSigningPath { Electronic, Certificate }
