using System;
using System.Threading.Tasks;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Models.Http;

namespace ClassControl.Business.UseCase.HttpUseCase;


    /// <summary>
    /// Base for all HTTP use cases. Callers set the payload with SetDataObject before Execute, and
    /// each subclass casts dataObject to the type it expects.
    /// </summary>
    public abstract class HttpUseCase : IHttpUseCase
    {
        protected readonly IHttpTaskFactory _httpTaskFactory;
           protected object dataObject;

    protected HttpUseCase(IHttpTaskFactory httpTaskFactory)
        {
              _httpTaskFactory = httpTaskFactory ?? throw new ArgumentNullException(nameof(httpTaskFactory));
       }

        public abstract Task<HttpUseCaseResponse> Execute();

        protected object GetData()
        {
            return dataObject;
        }
       public void SetDataObject(object obj)
        {
           dataObject = obj;
        }
   }
