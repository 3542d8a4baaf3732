using System;
using System.Collections.Generic;

namespace GarroVik
{
    // Cast나 streaming에 대한 기본정보 및 Embed여부
    public class CastSurveyInfo
	{
		nfloat _width;
		nfloat _height;
		int _round;
		bool _embed;

		Dictionary<string, string> _urls;

		public nfloat Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public nfloat Height
		{
			get { return _height; }
			set { _height = value; }
		}

		public int Rounds
		{
			get { return _round; }
			set { _round = value; }
		}


		public bool Embed
		{
			get { return _embed; }
			set { _embed = value; }
		}

		public Dictionary<string, string> Urls
		{
			get { return _urls; }
			set { _urls = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CastSurveyInfo"/> class.
		/// </summary>
		public CastSurveyInfo()
		{
			// Urls info을 사용하기전에 반드시 한번 초기화 해야함
			Urls = new Dictionary<string, string>();
			Rounds = 0;
			Width = 0;
			Height = 0;
			Embed = false;
		}
    }


}
