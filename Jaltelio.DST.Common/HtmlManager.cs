/*
 * Builds an HTML page by inserting content into a master HTML template downloaded from a URL, then
 * substituting registered "$name" variables. Before insertion, the content's "@name: value" header
 * lines are stripped into HtmlInfo.Variables. LoadHtmlAsync fetches the content relative to the
 * base URL and hands it to CreateHtmlAsync, and variable getters from SetVariable are evaluated on
 * each call. Unlike the flow document path, line breaks, tabs and carriage returns are left in
 * place.
 */
namespace Jaltelio.DST
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;

	public class HtmlInfo
	{
		public string Html { get; set; }

		public Dictionary< string, string > Variables { get; } = new Dictionary< string, string >();
	}

	public class HtmlManager
	{
		#region Constructors

		public HtmlManager( Uri masterUrl, Uri baseUrl )
		{
			this._masterUrl = masterUrl;
			this._baseUrl = baseUrl;
		}

		#endregion

		#region Public Methods

		public void SetVariable( string variableName, Func< object > getValue )
		{
			this._variables[ variableName ] = getValue;
		}

		public void SetVariable( string variableName, object value )
		{
			this.SetVariable( variableName, () => value );
		}

		public async Task< HtmlInfo > CreateHtmlAsync( string contentHtml )
		{
			var htmlInfo = new HtmlInfo();

			var lines = contentHtml.Split( '\n' ).ToList();
			// Ends one past the first non-header line, so Skip(headerEndIndex - 1) keeps that
			// line, while blank lines before it are dropped with the header.
			var headerEndIndex = 0;
			foreach ( var line in lines )
			{
				headerEndIndex++;

				var trimedLine = line.Trim();
				if ( trimedLine.IsNullOrEmpty() )
					continue;

				if ( !trimedLine.StartsWith( "@" ) )
					break;

				var values = trimedLine.Remove( "@" ).Trim().Split( ':' );
				if ( values.Length != 2 )
					continue;

				htmlInfo.Variables[ values[ 0 ].Trim() ] = values[ 1 ].Trim();
			}

			// The '\r' left at line ends by splitting on '\n' is not removed on this path.
			contentHtml = lines
				.Skip( headerEndIndex - 1 )
				.ToCsv( "\n" );

			var stylesHeaderHtml = await this.ReadFromUrlAsync( this._masterUrl );
			var formattedMasterHtml = stylesHeaderHtml
				.Replace( "$CONTENT", contentHtml );

			// Substitution runs over the whole page after $CONTENT is inserted, so tokens in the
			// content are replaced too. A null value removes its token.
			foreach ( var pair in this._variables )
			{
				var value = pair.Value();
				formattedMasterHtml = formattedMasterHtml.Replace( "$" + pair.Key, value?.ToString() );
			}

			htmlInfo.Html = formattedMasterHtml;

			return htmlInfo;
		}

		public async Task< HtmlInfo > LoadHtmlAsync( string relativePath )
		{
			var absoluteUrl = new Uri( this._baseUrl, relativePath );
			var content = await this.ReadFromUrlAsync( absoluteUrl );

			return
				await this.CreateHtmlAsync( content );
		}

		private Task< string > ReadFromUrlAsync( Uri url )
		{
			return Task.Run( () =>
			{
				using ( var client = new WebClient() { Encoding = Encoding.UTF8 } )
				{
					return client.DownloadString( url );
				}
			} );
		}

		#endregion

		#region Private Data Members

		private readonly Uri _masterUrl;
		private readonly Uri _baseUrl;
		private readonly Dictionary< string, Func< object > > _variables = new Dictionary< string, Func< object > >();

		#endregion
	}
}
