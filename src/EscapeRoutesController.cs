/*
 * Keeps a list of escape-route rows and one selected row, and passes them to a view. It also saves
 * new routes and edits, and switches routes and the equipment linked to them on or off. GetData
 * fills DataList with a search, and NextData or SelectData(id) picks one row from it. SelectData
 * swaps in a fresh context, reloads the row with its equipment links and shows it.
 * Update_TB_ROTA_EQUIPAMENTO, ExecuteRoute and DisableRoute then change SelectedData through that
 * same context, so a route must be selected first. Rows are never deleted: ST_ATIVO "0" hides them
 * from searches and from route runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Controllers.Interfaces;

namespace Controllers
{
	public class EscapeRoutesController : DataController
	{
		private IEscapeRouteView _View;
		private List<TB_ROTA_FUGA> _DataList;
		/// <summary>
		/// -1 means no step yet, so the first NextData call lands on index 0.
		/// </summary>
		private int _SelectedIndex = -1;
		private TB_ROTA_FUGA _SelectedData;

		public EscapeRoutesController(IEscapeRouteView view, decimal cO_PESSOA) : base(cO_PESSOA)
		{
			this._View = view;
			this._DataList = new List<TB_ROTA_FUGA>();

			this._View.SetController(this);
		}

		public List<TB_ROTA_FUGA> DataList
		{
			get { return this._DataList; }
		}
		public TB_ROTA_FUGA SelectedData
		{
			get { return this._SelectedData; }
			set { this._SelectedData = value; }
		}

		public void LoadView()
		{

		}
		public void AddData(TB_ROTA_FUGA data)
		{
			// Only four fields are copied, so the key is left for the database to assign.
			TB_ROTA_FUGA added = db.TB_ROTA_FUGA.Add(new TB_ROTA_FUGA()
			{
				CO_PESSOA_CADASTRO = data.CO_PESSOA_CADASTRO,
				DS_ROTA_FUGA = data.DS_ROTA_FUGA,
				DT_CADASTRO = data.DT_CADASTRO,
				ST_ATIVO = data.ST_ATIVO
			});

			db.SaveChanges();
			this._View.RefreshData(false);
			// The route just added, with the key the database gave it, becomes the selection.
			this.SelectedData = added;
		}
		public void DeleteData()
		{

		}
		public void UpdateData(TB_ROTA_FUGA updated)
		{
			// Find returns the row the context tracks, so the values copied onto it are what
			// SaveChanges writes.
			TB_ROTA_FUGA old = db.TB_ROTA_FUGA.Find(updated.CO_SEQ_ROTA_FUGA);
			old.CO_PESSOA_CADASTRO = updated.CO_PESSOA_CADASTRO;
			old.DS_ROTA_FUGA = updated.DS_ROTA_FUGA;
			old.DT_CADASTRO = updated.DT_CADASTRO;
			old.ST_ATIVO = updated.ST_ATIVO;

			db.SaveChanges();
			this._View.RefreshData(false);

		}
		public override int GetData(string text, int dataLimit)
		{
			this._DataList.Clear();

			// Both sides are uppercased, so the match ignores case; rows with ST_ATIVO "0" are
			// left out.
			text = text.ToUpper();
			IQueryable<TB_ROTA_FUGA> query = db.Execute(db.TB_ROTA_FUGA
												.Where(x => x.DS_ROTA_FUGA.ToUpper().Contains(text) && x.ST_ATIVO != "0"));
			// The list is filled only below the limit, and the caller always gets the count. With
			// dataLimit 50, 12 matches fill 12 rows and return 12, while 80 matches leave the list
			// empty and return 80.
			if (query.Count() < dataLimit)
			{
				this._DataList = query.ToList();
			}
			return query.Count();
		}
		public void NextData()
		{
			// Wraps to the first item after the last; an empty list keeps the selection.
			if (this.DataList.Count == 0) return;
			if (++_SelectedIndex >= this.DataList.Count)
				this._SelectedIndex = 0;
			this.SelectedData = this.DataList[this._SelectedIndex];
		}
		public void SelectData(TB_ROTA_FUGA data)
		{
			// With a new context, rows from earlier loads show as Detached, so they are found
			// again by key before reloading.
			db.Dispose(); db = new DataBase();
			// Key 0 marks an unsaved route, so a fresh entity from the context is selected
			// instead.
			if (data.CO_SEQ_ROTA_FUGA == 0)
			{
				_SelectedData = db.TB_ROTA_FUGA.Create();
			}
			else
			{
				try
				{
					if (db.Entry(data).State == System.Data.Entity.EntityState.Detached)
						data = db.TB_ROTA_FUGA.Find(data.CO_SEQ_ROTA_FUGA);

					// Loading the links and any missing equipment here lets ExecuteRoute and
					// DisableRoute read item.TB_EQUIPAMENTO later.
					db.Entry(data).Reload();
					db.Entry(data).Collection(x => x.TB_ROTA_EQUIPAMENTO).Load();

					foreach (TB_ROTA_EQUIPAMENTO item in data.TB_ROTA_EQUIPAMENTO.Where(x => x.TB_EQUIPAMENTO == null))
						db.Entry(item).Reference(x => x.TB_EQUIPAMENTO).Load();

				}
				catch (Exception e)
				{
					// The error is written out and then rethrown, so the previous selection stays
					// unchanged.
					Console.WriteLine("Uma exceção oucorreu: " + e.Message);
					throw;
				}

				this._SelectedData = data;
			}
			this._View.LoadToView(SelectedData);
		}
		public override void SelectData(decimal id)
		{
			// A row already in DataList is used first; otherwise the row is looked up by key.
			this.SelectData(this.DataList.Find((TB_ROTA_FUGA c) => c.CO_SEQ_ROTA_FUGA.Equals(id)) ?? db.TB_ROTA_FUGA.Find(id));
		}
		public bool SearchText(TB_ROTA_FUGA data, string text)
		{
			if (data == null) return false;

			text = text.ToUpper();
			if (data.DS_ROTA_FUGA.ToUpper().Contains(text)) return true;
			return false;
		}
		public bool SearchText(string text)
		{
			return SearchText(this._SelectedData, text);
		}

		/// <summary>
		/// Soft delete: the route and each of its links get ST_ATIVO "0", stamped with the
		/// logged-in person and the current time.
		/// </summary>
		public override void RemoveSelectedData()
		{
			TB_ROTA_FUGA old = db.TB_ROTA_FUGA.Find(SelectedData.CO_SEQ_ROTA_FUGA);

			if(old.TB_ROTA_EQUIPAMENTO!=null)
			{
				foreach (TB_ROTA_EQUIPAMENTO item in old.TB_ROTA_EQUIPAMENTO)
				{
					item.ST_ATIVO = "0";
					item.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					item.DT_CADASTRO = DateTime.Now;
				}
			}
			old.ST_ATIVO = "0";
			old.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
			old.DT_CADASTRO = DateTime.Now;

			db.SaveChanges();
		}
		
		/// <summary>
		/// Links are matched on CO_EQUIPAMENTO. Matches take the input values and leave inputList;
		/// unmatched existing links get "0"; what remains in inputList is inserted. For existing
		/// A,B and input B,C, A is switched off, B is updated and C is added.
		/// </summary>
		public void Update_TB_ROTA_EQUIPAMENTO(List<TB_ROTA_EQUIPAMENTO> inputList)
		{
			foreach (TB_ROTA_EQUIPAMENTO item in SelectedData.TB_ROTA_EQUIPAMENTO)
			{
				TB_ROTA_EQUIPAMENTO newItem = inputList.Find(x => x.CO_EQUIPAMENTO == item.CO_EQUIPAMENTO);

				if (newItem != null)
				{
					item.CO_EQUIPAMENTO = newItem.CO_EQUIPAMENTO;
					item.CO_PESSOA_CADASTRO = newItem.CO_PESSOA_CADASTRO;
					item.CO_ROTA_FUGA = newItem.CO_ROTA_FUGA;
					item.DT_CADASTRO = newItem.DT_CADASTRO;
					item.ST_ATIVO = newItem.ST_ATIVO;
					item.ST_MODO_OPERACAO = newItem.ST_MODO_OPERACAO;
					inputList.Remove(newItem);
				}
				else
				{
					item.ST_ATIVO = "0";
				}
			}


			db.TB_ROTA_EQUIPAMENTO.AddRange(inputList);
			db.SaveChanges();

		}
		/// <summary>
		/// The route gets "2", and each active link with active equipment writes its
		/// ST_MODO_OPERACAO onto that equipment. Each equipment row is reloaded first, so only
		/// these fields overwrite its current database values.
		/// </summary>
		public void ExecuteRoute()
		{
			SelectedData.ST_ATIVO = "2";
			foreach (TB_ROTA_EQUIPAMENTO item in SelectedData.TB_ROTA_EQUIPAMENTO
				.Where(x => x.ST_ATIVO != "0" && x.TB_EQUIPAMENTO.ST_ATIVO != "0"))
			{
				TB_EQUIPAMENTO tb_equip = db.TB_EQUIPAMENTO.Find(item.TB_EQUIPAMENTO.CO_SEQ_EQUIPAMENTO);
				db.Entry(tb_equip).Reload();
				tb_equip.ST_ATIVO = item.ST_MODO_OPERACAO;
				tb_equip.ST_ATUALIZADO = "0";
				tb_equip.DT_CADASTRO = DateTime.Now;
				tb_equip.CO_PESSOA_CADASTRO = base.CO_PESSOA_LOGADA;
				item.DT_CADASTRO = tb_equip.DT_CADASTRO;
				item.CO_PESSOA_CADASTRO = base.CO_PESSOA_LOGADA;
			}
			db.SaveChanges();
		}
		/// <summary>
		/// Like ExecuteRoute, except the route and each affected equipment row get "1".
		/// </summary>
		public void DisableRoute()
		{
			SelectedData.ST_ATIVO = "1";
			foreach (TB_ROTA_EQUIPAMENTO item in SelectedData.TB_ROTA_EQUIPAMENTO
				.Where(x => x.ST_ATIVO != "0" && x.TB_EQUIPAMENTO.ST_ATIVO != "0"))
			{
				TB_EQUIPAMENTO tb_equip = db.TB_EQUIPAMENTO.Find(item.TB_EQUIPAMENTO.CO_SEQ_EQUIPAMENTO);
				db.Entry(tb_equip).Reload();
				tb_equip.ST_ATIVO = "1";
				tb_equip.ST_ATUALIZADO = "0";
				tb_equip.DT_CADASTRO = DateTime.Now;
				tb_equip.CO_PESSOA_CADASTRO = base.CO_PESSOA_LOGADA;
				item.DT_CADASTRO = tb_equip.DT_CADASTRO;
				item.CO_PESSOA_CADASTRO = base.CO_PESSOA_LOGADA;
			}
			db.SaveChanges();
		}
	}
}
