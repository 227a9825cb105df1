/*
 * Sets up bulk synchronize requests that match TEntity by its "Name" key, with and without a TOut
 * type. Each constructor gives the base profile the request's Items, then sets the key.
 */
using System;
using System.Linq.Expressions;
using Miteza.Infrastructure.Crud.Configuration;

namespace Miteza.Infrastructure.Crud.Requests
{
	public class SynchronizeByNameRequestProfile<TEntity, TIn>
		: CrudBulkRequestProfile<SynchronizeByNameRequest<TEntity, TIn>, TIn>
		where TEntity : class
	{
		public SynchronizeByNameRequestProfile()
			: base((Expression<Func<SynchronizeByNameRequest<TEntity, TIn>, System.Collections.Generic.IEnumerable<TIn>>>) (request => request.Items))
		{
			this.ForEntity<TEntity>()
			    .UseKeys("Name");
		}
	}
	
	public class SynchronizeByNameRequestProfile<TEntity, TIn, TOut>
		: CrudBulkRequestProfile<SynchronizeByNameRequest<TEntity, TIn, TOut>, TIn>
		where TEntity : class
	{
		public SynchronizeByNameRequestProfile()
			: base((Expression<Func<SynchronizeByNameRequest<TEntity, TIn, TOut>, System.Collections.Generic.IEnumerable<TIn>>>) (request => request.Items))
		{
			this.ForEntity<TEntity>()
			    .UseKeys("Name");
		}
	}
}
