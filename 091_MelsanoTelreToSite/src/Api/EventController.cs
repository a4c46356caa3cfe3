using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Event;
using Melsano.TelreTo.Site.BL;
using Melsano.TelreTo.Site.Classes;
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using Melsano.TelreTo.Client;

namespace Melsano.TelreTo.Site.Api
{
    /// <summary>
    /// Controller de operações com eventos de assinatura gerenciados pela TelreTo.
    /// </summary>
    public class EventController : BaseApiController
    {
        private EventBL _eventBL;
        /// <summary>
        /// The business object is created on first use and reused for the rest of this controller
        /// instance, sharing the same request-scoped database context.
        /// </summary>
        public EventBL EventBL
        {
            get
            {
                if (_eventBL == null)
                {
                    _eventBL = new EventBL(OwinDbContext);
                }
                return _eventBL;
            }
        }

        /// <summary>
        /// Método para consultar os dados de eventos de sua conta.
        /// </summary>
        /// <param name="request">Os parâmetros para consulta dos eventos.</param>
        /// <param name="pagination">Os parâmetros para paginação.</param>
        /// <returns>A lista de eventos encontrados.</returns>
        /// <remarks>
        /// **ATENÇÃO:** Qualquer produto que estiver integrado com a TelreTo não deve fazer a chamada deste método, pois a consulta de eventos não fornece nenhuma informação sobre o formato original dos documentos. Este método deve ser chamado somente em cenários com interação humana, caso o usuário deseje explorar os números históricos de transações em sua conta. Caso esteja buscando os resultados de uma assinatura, utilize o método `SignatureResults/FromToken/{signatureToken}`, informando o token retornado quando iniciou a assinatura.
        /// </remarks>
        [HttpGet, Route("Api/Events")]
        [ResponseType(typeof(PaginatedList<EventSummary>))]
        public async Task<IHttpActionResult> List([FromUri] EventsRequest request, [FromUri] PaginatedRequest pagination)
        {
            // The caller's own UserId is used, so this route only ever lists events belonging to
            // the authenticated user.
            return await listEventsAsync(UserId, request, pagination);
        }

        /// <summary>
        /// Método para consultar os dados de eventos de outro usuário da conta. Este método pode ser utilizado somente pelo usuário que possui as credenciais de acesso da conta e pode ser utilizado como um mecanismo de delegação de acesso, onde o usuário de credenciais pode recuperar os resultados de transações realizadas por outro usuário.
        /// </summary>
        /// <param name="id">Id único do usuário a ser consultado.</param>
        /// <param name="request">Os parâmetros para consulta dos eventos.</param>
        /// <param name="pagination">Os parâmetros para paginação.</param>
        /// <returns>A lista de eventos encontrados.</returns>
        /// <remarks>
        /// **ATENÇÃO:** Qualquer produto que estiver integrado com a TelreTo não deve fazer a chamada deste método, pois a consulta de eventos não fornece nenhuma informação sobre o formato original dos documentos. Este método deve ser chamado somente em cenários com interação humana, caso o usuário deseje explorar os números históricos de transações na conta. Caso esteja buscando os resultados de uma assinatura, utilize o método `SignatureResults/FromToken/{signatureToken}`, informando o token retornado quando iniciou a assinatura.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpGet, Route("Api/Users/{id}/Events")]
        [ResponseType(typeof(List<EventSummary>))]
        public async Task<IHttpActionResult> ListOfUser([FromUri] string id, [FromUri] EventsRequest request, [FromUri] PaginatedRequest pagination)
        {
            // Here the user id comes from the route, and only the IsAdmin claim restricts who may
            // read another user's events.
            return await listEventsAsync(id, request, pagination);
        }

        /// <summary>
        /// Método para recuperar os dados de um evento pelo seu Id.
        /// </summary>
        /// <param name="id">O Id único do evento a ser recuperado.</param>
        /// <returns>O objeto de evento de assinatura encontrado.</returns>
        [HttpGet, Route("Api/Events/{id}")]
        [ResponseType(typeof(EventModel))]
        public async Task<IHttpActionResult> Get(Guid id)
        {
            // The lookup passes both the event id and the caller's UserId, so it is scoped to the
            // caller rather than to the id alone.
            var result = await OwinDbContext.GetEvent(id, UserId);
            var resultModel = ModelConversions.ToModel(result);
            return Ok(resultModel);
        }

        private async Task<IHttpActionResult> listEventsAsync(string userID, EventsRequest request, PaginatedRequest pagination)
        {
            var query = EventBL.MakeQuery(userID, request);
            // Paging and the mapping to summaries are applied to the query built by MakeQuery, so
            // the filters run before each page is cut.
            var resultModel = await Paginate(pagination, query, ModelConversions.ToSummary);
            return Ok(resultModel);
        }
    }
}
