/*
 * Configures bulk synchronize requests keyed by Guid: each profile gives the base class a selector
 * for the request's Items, then names "Guid" as the key for TEntity.
 */
using System.Linq.Expressions;
using Miteza.Infrastructure.Crud.Configuration;

namespace Miteza.Infrastructure.Crud.Requests
{
	public class SynchronizeByGuidRequestProfile<TEntity, TIn>
		: CrudBulkRequestProfile<SynchronizeByGuidRequest<TEntity, TIn>, TIn>
		where TEntity : class
	{
		public SynchronizeByGuidRequestProfile()
			: base(request => request.Items)
		{
			this.ForEntity<TEntity>()
			    .UseKeys("Guid");
		}
	}
	
	/// <summary>
	/// Same setup for the request variant that also carries a TOut type parameter.
	/// </summary>
	public class SynchronizeByGuidRequestProfile<TEntity, TIn, TOut>
		: CrudBulkRequestProfile<SynchronizeByGuidRequest<TEntity, TIn, TOut>, TIn>
		where TEntity : class
	{
		public SynchronizeByGuidRequestProfile()
			: base(request => request.Items)
		{
			this.ForEntity<TEntity>()
			    .UseKeys("Guid");
		}
	}
}
