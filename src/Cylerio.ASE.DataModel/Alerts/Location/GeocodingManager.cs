using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
	/// <summary>
	/// Manages the geocode requests.
	/// </summary>
	[ComVisible(false)]
	public class GeocodingManager
	{
		/// <summary>
		/// Pause in milliseconds after every real geocoder request, so one calling thread sends at
		/// most about five requests per second.
		/// </summary>
		private const int GeocodeRequestInterval = 200;
		/// <summary>
		/// Used only as the denominator of GeocodeRequestPercentage; nothing here stops requests
		/// once the count reaches it.
		/// </summary>
		private const int GeocodeRequestLimit = 2500;

		private long geocodeRequestCount;
		private readonly IDictionary<string, GeocodeResponse> geocodeResponses;		
		private string lastResponseAddress;
		private GeocodeResponse lastGeocodeResponse;

		private readonly string clientId;
		private readonly string signature;

		/// <summary>
		/// Gets the geocode request count.
		/// </summary>
		/// <value>The geocode request count.</value>
		public long GeocodeRequestCount
		{
			get
			{
				return geocodeRequestCount;
			}
		}

		/// <summary>
		/// Gets the geocode request percentage.
		/// </summary>
		/// <value>The geocode request percentage.</value>
		public long GeocodeRequestPercentage
		{
			get
			{
				// Integer division truncates, e.g. 1234 requests gives 123400 / 2500 = 49. The
				// value goes above 100 once the count passes the limit.
				return geocodeRequestCount * 100 / GeocodeRequestLimit;
			}
		}

		/// <summary>
		/// Gets the geocode responses.
		/// </summary>
		/// <value>The geocode responses.</value>
		public IDictionary<string, GeocodeResponse> GeocodeResponses
		{
			get
			{
				return geocodeResponses;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodingManager"/> class.
		/// </summary>
		public GeocodingManager()
		{
			geocodeRequestCount = 0;
			geocodeResponses = new Dictionary<string, GeocodeResponse>();
			clientId = null;
			signature = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodingManager"/> class.
		/// </summary>
		/// <param name="geocodeResponses">The geocode responses.</param>
		public GeocodingManager(IDictionary<string, GeocodeResponse> geocodeResponses)
		{
			geocodeRequestCount = 0;
			// The dictionary is kept as given, not copied, so responses added here also appear in
			// the caller's dictionary.
			this.geocodeResponses = geocodeResponses;
			clientId = null;
			signature = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodingManager"/> class.
		/// </summary>
		public GeocodingManager(string clientId, string signature)
		{
			geocodeRequestCount = 0;
			geocodeResponses = new Dictionary<string, GeocodeResponse>();
			this.clientId = clientId;
			this.signature = signature;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodingManager"/> class.
		/// </summary>
		/// <param name="geocodeResponses">The geocode responses.</param>
		public GeocodingManager(IDictionary<string, GeocodeResponse> geocodeResponses, string clientId, string signature)
		{
			geocodeRequestCount = 0;
			this.geocodeResponses = geocodeResponses;
			this.clientId = clientId;
			this.signature = signature;
		}

		/// <summary>
		/// Gets the coordinate specified by a postal code.
		/// </summary>
		/// <param name="postalCode">The postal address needed to be converted.</param>
		/// <param name="coordinate">The requested coordinate.</param>
		/// <param name="useGeocoder">Try a geocode request in case no coordinate was found.</param>
		/// <returns></returns>
		public string GetCoordinateByPostalCode(ref string postalCode, out ICoordinate coordinate, bool useGeocoder = true)
		{
			// Remove all whitespaces
			postalCode = Regex.Replace(postalCode, @"[ \f\n\r\t\v]", string.Empty);

			// Validate the postalCode
			var matches = Regex.Matches(postalCode, @"[0-9]{4}[a-zA-Z]{0,2}");

			// Exactly one match is required. "12345678" gives two matches and is rejected;
			// postalCode is then left with only its whitespace removed.
			if (matches.Count < 1 || matches.Count > 1)
			{
				coordinate = null;
				return "INVALID_REQUEST";				
			}

			// The caller's postalCode becomes the normalized form. A match with all six characters
			// (four digits and two letters) is kept whole. "1234A" is cut to "1234".
			postalCode = matches[0].ToString();
			if(postalCode.Length != 6)
			{
				postalCode = postalCode.Substring(0, 4);
			}

			var result = GetCoordinateByWebSafeAddress(postalCode, useGeocoder);

			coordinate = result.Coordinate;
			return result.Status;
		}

		/// <summary>
		/// Gets the coordinate specified by a address.
		/// </summary>
		/// <param name="address">The address needed to be converted.</param>
		/// <param name="coordinate">The requested coordinate.</param>
		/// <param name="useGeocoder">Try a geocode request in case no coordinate was found.</param>
		/// <returns></returns>
		public string GetCoordinateByAddress(string address, out ICoordinate coordinate, bool useGeocoder = true)
		{
			address = Geocoder.ConvertToWebSafeValue(address);

			// An address that is empty after conversion returns a null status, not a status
			// string.
			if (string.IsNullOrEmpty(address))
			{
				coordinate = null;
				return null;
			}

			var result = GetCoordinateByWebSafeAddress(address, useGeocoder);
			coordinate = result.Coordinate;
			return result.Status;
		}

		/// <summary>
		/// Resets the request count.
		/// </summary>
		public void ResetRequestCount()
		{
			geocodeRequestCount = 0;
		}

		/// <summary>
		/// Gets the coordinate specified by a safe web address.
		/// </summary>
		/// <param name="address">The address needed to be converted.</param>
		/// <param name="useGeocoder">Try a geocode request in case no coordinate was found.</param>
		/// <returns></returns>
		private GeocodeResponse GetCoordinateByWebSafeAddress(string address, bool useGeocoder = true)
		{
			// Holds the last successful address and its response, checked before the dictionary.
			// It is set only on a dictionary hit or a response with coordinates.
			if (address.Equals(lastResponseAddress))
			{
				return lastGeocodeResponse;
			}

			GeocodeResponse result;
			if (TryGetItem(address, out result))
			{
				lastResponseAddress = address;
				lastGeocodeResponse = result;
				return result;
			}

			// On a cache miss without the geocoder, nothing is counted or stored, so a later call
			// with the geocoder still makes the request.
			if (!useGeocoder)
			{
				return new GeocodeResponse("ZERO_RESULTS", null);
			}

			var requestUri = CreateAddressRequestUri(address);
			// Counted before the call, so a request that fails or throws still counts.
			geocodeRequestCount++;

			double? lat,lng;
			var response = Geocoder.GetCoordinates(requestUri, out lat, out lng);

			if (lat.HasValue && lng.HasValue)
			{
				result = new GeocodeResponse(response, new Coordinate(lat.Value, lng.Value));
				lastResponseAddress = address;
				lastGeocodeResponse = result;
			}
			else
			{
				result = new GeocodeResponse(response, null);
			}

			// Quota and denial statuses are not stored, so the same address is tried again later.
			// Every other status is stored, including results without a coordinate, and is not
			// requested again.
			if (!response.Equals("OVER_QUERY_LIMIT") && !response.Equals("REQUEST_DENIED"))
			{
				AddItem(address, result);
			}

			// Blocks the calling thread after each real request, whatever its outcome.
			Thread.Sleep(GeocodeRequestInterval);
			return result;
		}

		/// <summary>
		/// Creates the address request URI.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <returns></returns>
		private string CreateAddressRequestUri(string address)
		{
			// Requests are made in Dutch and restricted to country NL through the address
			// components.
			var parameters = new Dictionary<ParameterType, string>{
				{ParameterType.language, "nl"},
				{ParameterType.components, ""}
			};

			var addressComponents = new Dictionary<ComponentType, string>
			                        	{
			                        		{ComponentType.country, "NL"}
			                        	};

			var requestUri = Geocoder.CreateRequestUri(true, ResponseType.xml, LookupType.address, address, parameters,
			                                           addressComponents, false, clientId, signature);
			return requestUri;
		}

		/// <summary>
		/// Gets the item value by the specified key.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <param name="geocodeResponse">The geocode response</param>
		/// <returns></returns>
		private bool TryGetItem(string address, out GeocodeResponse geocodeResponse)
		{
			geocodeResponse = null;

			if(geocodeResponses.ContainsKey(address))
			{
				geocodeResponse = geocodeResponses[address];
				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds a the specified value by the key
		/// </summary>
		/// <param name="address">The address.</param>
		/// <param name="coordinate">The coordinate.</param>
		private void AddItem(string address, GeocodeResponse coordinate)
		{
			// The indexer replaces an existing entry for the same address instead of throwing.
			geocodeResponses[address] = coordinate;
		}
	}

	/// <summary>
	/// Represents the response 
	/// </summary>
	[ComVisible(false)]
	public class GeocodeResponse
	{
		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		public string Status { get; set; }

		/// <summary>
		/// Gets or sets the coordinate.
		/// </summary>
		/// <value>The coordinate.</value>
		public ICoordinate Coordinate { get; set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodeResponse"/> class.
		/// </summary>
		public GeocodeResponse()
		{
			Status = string.Empty;
			Coordinate = null;

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodeResponse"/> class.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <param name="coordinate">The coordinate.</param>
		public GeocodeResponse(string status, ICoordinate coordinate)
		{
			Status = status;
			Coordinate = coordinate;
		}
	}
}
