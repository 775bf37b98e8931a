/*
 * Turns XAML content with an optional "@name: value" header into a full flow document string. The
 * content is inserted into a master template downloaded from a URL, and registered variables are
 * substituted into the result. CreateFlowDocumentAsync does the parsing and substitution, while
 * LoadFlowDocumentAsync first downloads the content relative to the base URL. Variables set
 * through SetVariable are stored as getters and evaluated again on each creation call.
 */
namespace Jaltelio.DST
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;

	public class FlowDocumentInfo
	{
		public string Content { get; set; }

		public Dictionary< string, string > Variables { get; } = new Dictionary< string, string >();
	}

	public class FlowDocumentManager
	{
		#region Constructors

		public FlowDocumentManager( Uri masterUrl, Uri baseUrl )
		{
			this._masterUrl = masterUrl;
			this._baseUrl = baseUrl;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Registering the same name again replaces the earlier getter, and the getter runs on
		/// every document creation, so it can reflect changing state.
		/// </summary>
		public void SetVariable( string variableName, Func< object > getValue )
		{
			this._variables[ variableName ] = getValue;
		}

		public void SetVariable( string variableName, object value )
		{
			this.SetVariable( variableName, () => value );
		}

		public async Task< FlowDocumentInfo > CreateFlowDocumentAsync( string contentXaml )
		{
			var documentInfo = new FlowDocumentInfo();

			var lines = contentXaml.Split( '\n' ).ToList();
			// Counts every line visited, including blank header lines and the first non-header
			// line that ends the loop. Example: "@Title: A", "", "<Paragraph/>" gives 3, and
			// Skip(2) keeps only the paragraph. If every line is header or blank, only the last
			// line is kept.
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

				documentInfo.Variables[ values[ 0 ].Trim() ] = values[ 1 ].Trim();
			}

			contentXaml = lines
				.Skip( headerEndIndex -  1)
				.ToCsv( "<LineBreak/>" );
			
			var content = await this.ReadFromUrlAsync( this._masterUrl );
			// $CONTENT is inserted before the newline and tab replacements, so they apply to the
			// content as well. The '\r' left at line ends by splitting on '\n' is removed here.
			content = content
				.Replace( "$CONTENT", contentXaml )
				.Replace( "\n", "<LineBreak/>" )
				.Replace( "\r", "" )
				.Replace( "\t", "" );

			// Variables are replaced after the content is inserted, so "$name" tokens inside the
			// content are substituted too. A null value removes the token, and a name that is a
			// prefix of a longer token also matches inside it.
			foreach ( var pair in this._variables )
			{
				var value = pair.Value();
				content = content.Replace( "$" + pair.Key, value?.ToString() );
			}

			documentInfo.Content = content;

			return documentInfo;
		}

		public async Task< FlowDocumentInfo > LoadFlowDocumentAsync( string relativePath )
		{
			var absoluteUrl = new Uri( this._baseUrl, relativePath );
			var content = await this.ReadFromUrlAsync( absoluteUrl );

			return 
				await this.CreateFlowDocumentAsync( content );
		}

		private Task< string > ReadFromUrlAsync( Uri url )
		{
			// Runs the blocking WebClient download on the thread pool with a new client per call,
			// so download errors surface through the returned task.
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
