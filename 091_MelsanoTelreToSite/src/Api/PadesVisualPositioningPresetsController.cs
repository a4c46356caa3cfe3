using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Api;
using System.Web.Http;
using System.Web.Http.Controllers;
using Melsano.TelreTo.Client;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Api.PadesSignature;
using System.Web.Http.Description;
using Melsano.Pki;

namespace Melsano.TelreTo.Site.Api
{
    /// <summary>
    /// Controller para geração de presets para assinatura visual do PAdES.
    /// </summary>
    [AllowAnonymous]
    public class PadesVisualPositioningPresetsController : BaseApiController
    {
        /// <summary>
        /// Método para calcular o posicionamento visual para o caso de uma única página, porém com várias assinaturas, por conveniência alinhadas na página de maneira automática.
        /// </summary>
        /// <param name="pageNumber">Número de página do posição. Utilizar o valor -1 para indicar a última página da página, o valor 1 para indicar a primeira página ou o valor 0 para indicar uma página que será acrescentada ao final da página atual.</param>
        /// <param name="rows">Número de assinaturas empilhadas na lateral esquerda da página.</param>
        /// <returns>Os parâmetros de posicionamento da assinatura.</returns>
        [HttpGet, Route("Api/PadesVisualPositioningPresets/Footnote"), ResponseType(typeof(PadesVisualPositioningModel))]
        public IHttpActionResult GetFootnote(int pageNumber = -1, int rows = 1)
        {
            // The whole layout comes from the library preset; this endpoint only forwards
            // pageNumber and rows and converts the result to the API model.
            var result = ModelConversions.ToModel(Melsano.Pki.Pades.PadesVisualAutoPositioning.GetFootnote(pageNumber, rows));
            return Ok(result);
        }

        /// <summary>
        /// Método para calcular o posicionamento visual para o caso de uma única página, porém com várias assinaturas, por conveniência alinhadas na página de maneira automática, começando de baixo para cima.
        /// </summary>
        /// <param name="pageNumber">Número de página do posição. Utilizar o valor -1 para indicar a última página da página, o valor 1 para indicar a primeira página ou o valor 0 para indicar uma página que será acrescentada ao final da página atual.</param>
        /// <returns>Os parâmetros de posicionamento da assinatura.</returns>
        [HttpGet, Route("Api/PadesVisualPositioningPresets/FootnoteBottomUp"), ResponseType(typeof(PadesVisualPositioningModel))]
        public IHttpActionResult GetFootnoteBottomUp(int pageNumber = -1)
        {
            // All lengths below are in centimeters: a 1 cm margin on each side, 4.2 by 1.8 cm
            // signature boxes and 0.3 cm between rows, stacked from the bottom of the current page
            // upward and filled left to right.
            var result = ModelConversions.ToModel(new Melsano.Pki.Pades.PadesVisualAutoPositioning
            {
                MeasurementUnits = Pki.Pades.PadesMeasurementUnits.Centimeters,
                Container = new Melsano.Pki.Pades.PadesVisualRectangle
                {
                    Left = 1,
                    Right = 1,
                    Bottom = 1,
                    Top = 1,
                },
                RowSpacing = 0.3,
                SignatureRectangleSize = new Melsano.Pki.Pades.PadesSize(4.2, 1.8),
                HorizontalDirection = Melsano.Pki.Pades.AutoPositioningHorizontalDirections.LeftToRight,
                VerticalDirection = Melsano.Pki.Pades.AutoPositioningVerticalDirections.CurrentPageBottomUp,
                PageNumber = pageNumber
            });
            return Ok(result);
        }

        /// <summary>
        /// Método para calcular o posicionamento visual para o caso de uma única assinatura que seja adicionada à página.
        /// </summary>
        /// <returns>Os parâmetros de posicionamento da assinatura.</returns>
        [HttpGet, Route("Api/PadesVisualPositioningPresets/NewPage"), ResponseType(typeof(PadesVisualPositioningModel))]
        public IHttpActionResult GetFootnote()
        {
            // This action takes no parameters, and the library's new-page preset alone decides
            // where the single signature goes.
            var result = ModelConversions.ToModel(Melsano.Pki.Pades.PadesVisualAutoPositioning.GetNewPage());
            return Ok(result);
        }
    }
}
