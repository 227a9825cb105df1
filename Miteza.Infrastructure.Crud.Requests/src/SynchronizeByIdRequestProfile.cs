/*
 * Configures bulk synchronize requests keyed by Id, in a variant with and one without TOut. Both
 * pass request.Items to the base profile as the item selector, then name "Id" as the TEntity key.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Miteza.Infrastructure.Crud.Configuration;

namespace Miteza.Infrastructure.Crud.Requests
{
	public class SynchronizeByIdRequestProfile<TEntity, TIn>
		: CrudBulkRequestProfile<SynchronizeByIdRequest<TEntity, TIn>, TIn>
		where TEntity : class
	{
		public SynchronizeByIdRequestProfile()
			: base((Expression<Func<SynchronizeByIdRequest<TEntity, TIn>, IEnumerable<TIn>>>) (request => request.Items))
		{
			this.ForEntity<TEntity>()
			    .UseKeys("Id");
		}
	}
	
	public class SynchronizeByIdRequestProfile<TEntity, TIn, TOut>
		: CrudBulkRequestProfile<SynchronizeByIdRequest<TEntity, TIn, TOut>, TIn>
		where TEntity : class
	{
		public SynchronizeByIdRequestProfile()
			: base((Expression<Func<SynchronizeByIdRequest<TEntity, TIn, TOut>, IEnumerable<TIn>>>) (request => request.Items))
		{
			this.ForEntity<TEntity>()
			    .UseKeys("Id");
		}
	}
}
