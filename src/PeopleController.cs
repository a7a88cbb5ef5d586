/*
 * Manages person records through the inherited db context. It adds, edits and deactivates people,
 * and keeps their access permissions, access profiles, identifiers, visited person and photo in
 * step. Most methods work on _SelectedData, so callers must first set it with AddData, UpdateData
 * or a SelectData overload before calling the Update_, Verify_ and image methods. Deactivation
 * sets ST_ATIVO to "0" instead of deleting rows. Every write also stamps CO_PESSOA_CADASTRO with
 * the logged-in person and DT_CADASTRO with the current time. The Verify_ helpers look for other
 * active people who hold the same document, and the CPF helpers also show warnings in a
 * MessageBox.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Data.ProviderBase;
using System.Data.Entity;
using Controllers.Interfaces;
using System.Windows.Forms;

namespace Controllers
{
	public class PeopleController : DataController
	{
		/// <summary>
		/// Holds a place id, its name and an active flag; no code in this class fills or reads it.
		/// </summary>
		public class PlacesAndPermitions
		{
			public decimal CO_LOCALIDADE;
			public String NO_LOCALIDADE;
			public String ST_ATIVO;
		}
		/// <summary>
		/// Set in the constructor; the view gets this controller back through SetController, so it
		/// can call the controller.
		/// </summary>
		private IPersonView _View;

		/// <summary>
		/// Exposed through DataList; no code in this class adds items to it.
		/// </summary>
		private List<decimal> _DataList = new List<decimal>();
		/// <summary>
		/// The current person. Most update and verify methods read its CO_SEQ_PESSOA, so they need
		/// it set first or they hit a null reference.
		/// </summary>
		private TB_PESSOA _SelectedData;
		/// <summary>
		/// When true, Get_TB_TIPO_PERFIL_ITEMS offers every person type; when false it offers only
		/// "Visitante".
		/// </summary>
		private bool _editEmployee;

		public PeopleController(IPersonView view, decimal CO_PESSOA) : base(CO_PESSOA)
		{
			_View = view;
			_View.SetController(this);
		}

		public List<decimal> DataList
		{
			get { return _DataList; }
		}

		public TB_PESSOA SelectedData
		{
			get { return _SelectedData; }
		}

		public bool editEmployee
		{
			get { return _editEmployee; }
			set
			{
				_editEmployee = value;
			}
		}

		public void LoadView()
		{
		}

		/// <summary>
		/// Creates a person of type 2, active "1", stamped with the logged-in person and the
		/// current time. It saves at once and keeps the tracked entity as the selection, so later
		/// Update_ calls link to this new person.
		/// </summary>
		public void AddData(string nome)
		{
			_SelectedData = db.TB_PESSOA.Add(new TB_PESSOA()
			{
				NO_PESSOA = nome,
				CO_TIPO_PESSOA = 2,
				ST_ATIVO = "1",
				DT_CADASTRO = DateTime.Now,
				CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA
			});

			db.SaveChanges();
		}

		public void DeleteData()
		{
		}

		/// <summary>
		/// Loads the stored row by key and copies the edited fields onto it, then points
		/// SelectedData at that tracked row instead of the passed object. A zero foreign key or an
		/// empty string becomes null, so the database gets no value rather than id 0 or blank text.
		/// For example, CO_EMPRESA 0 becomes null, and NU_CPF "" becomes null while "123" stays.
		/// </summary>
		public void UpdateData(TB_PESSOA updated)
		{
			TB_PESSOA p = db.TB_PESSOA.Find(updated.CO_SEQ_PESSOA);

			p.CO_TIPO_PESSOA = updated.CO_TIPO_PESSOA;
			p.NO_PESSOA = updated.NO_PESSOA;
			p.ST_PNE = updated.ST_PNE;
			p.ID_RISCO = updated.ID_RISCO;
			p.CO_EMPRESA = updated.CO_EMPRESA == 0 ? null : updated.CO_EMPRESA;
			p.CO_DEPARTAMENTO = updated.CO_DEPARTAMENTO == 0 ? null : updated.CO_DEPARTAMENTO; ;
			p.CO_CARGO = updated.CO_CARGO == 0 ? null : updated.CO_CARGO;
			p.NU_ANDAR = updated.NU_ANDAR == "" ? null : updated.NU_ANDAR;
			p.CO_ZONA_TEMPO = updated.CO_ZONA_TEMPO == 0 ? null : updated.CO_ZONA_TEMPO; ;
			p.NU_CPF = updated.NU_CPF == "" ? null : updated.NU_CPF;
			p.NU_RG = updated.NU_RG == "" ? null : updated.NU_RG;
			p.DS_ORGAO_EMISSOR = updated.DS_ORGAO_EMISSOR == "" ? null : updated.DS_ORGAO_EMISSOR;
			p.DS_LINK_FOTO = updated.DS_LINK_FOTO == "" ? null : updated.DS_LINK_FOTO;
			p.NU_PASSAPORTE = updated.NU_PASSAPORTE == "" ? null : updated.NU_PASSAPORTE;
			p.NU_CNH = updated.NU_CNH == "" ? null : updated.NU_CNH;
			p.NU_TELEFONE_PRINCIPAL = updated.NU_TELEFONE_PRINCIPAL == "" ? null : updated.NU_TELEFONE_PRINCIPAL;
			p.NU_TELEFONE_CELULAR = updated.NU_TELEFONE_CELULAR == "" ? null : updated.NU_TELEFONE_CELULAR;
			p.DS_EMAIL_PARTICULAR = updated.DS_EMAIL_PARTICULAR == "" ? null : updated.DS_EMAIL_PARTICULAR;
			p.DS_EMAIL_PROFISSIONAL = updated.DS_EMAIL_PROFISSIONAL == "" ? null : updated.DS_EMAIL_PROFISSIONAL;
			p.DT_NASCIMENTO = updated.DT_NASCIMENTO;
			p.DS_OBSERVACAO = updated.DS_OBSERVACAO == "" ? null : updated.DS_OBSERVACAO;
			// Forced to active, so saving an edit reactivates a person who had been deactivated.
			p.ST_ATIVO = "1";
			p.CO_MOTIVO_BLOQUEIO = updated.CO_MOTIVO_BLOQUEIO == 0 ? null : updated.CO_MOTIVO_BLOQUEIO;
			p.DT_INICIO_BLOQUEIO = updated.DT_INICIO_BLOQUEIO;
			p.DT_FIM_BLOQUEIO = updated.DT_FIM_BLOQUEIO;
			p.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
			p.DT_CADASTRO = DateTime.Now;
			p.CO_PESSOA_VISITADA = updated.CO_PESSOA_VISITADA;

			db.SaveChanges();
			_SelectedData = p;
		}

		/// <summary>
		/// Maps type description to id, for example for a selection list. ToDictionary throws if
		/// two types share one description.
		/// </summary>
		public Dictionary<string, decimal> Get_TB_TIPO_PERFIL_ITEMS()
		{
			if (editEmployee)
			{
				var co = db.Execute(db.TB_TIPO_PESSOA.Select(x => new { CO_SEQ_TIPO_PESSOA = x.CO_SEQ_TIPO_PESSOA, DS_TIPO = x.DS_TIPO }));
				return co.ToDictionary(a => a.DS_TIPO, a => a.CO_SEQ_TIPO_PESSOA);
			}
			else
			{
				var co = db.Execute(db.TB_TIPO_PESSOA.Where(x => x.DS_TIPO == "Visitante").Select(x => new { CO_SEQ_TIPO_PESSOA = x.CO_SEQ_TIPO_PESSOA, DS_TIPO = x.DS_TIPO }));
				return co.ToDictionary(a => a.DS_TIPO, a => a.CO_SEQ_TIPO_PESSOA);
			}
		}

		/// <summary>
		/// Disposes the current context and opens a new DataBase, so values come from the database
		/// and not from the old context's cache. Any unsaved changes tracked by the old context are
		/// lost. Key 0 gives a new unsaved entity made by Create.
		/// </summary>
		public TB_PESSOA SelectData(TB_PESSOA data)
		{
			db.Dispose();
			db = new DataBase();

			if (data.CO_SEQ_PESSOA == 0)
			{
				_SelectedData = db.TB_PESSOA.Create();
			}
			else
			{
				try
				{
					// An object not tracked by the new context is replaced by the instance that
					// Find loads, so that Reload runs on a tracked entity.
					if (db.Entry(data).State == EntityState.Detached)
						data = db.TB_PESSOA.Find(data.CO_SEQ_PESSOA);
					db.Entry(data).Reload();
				}
				catch (Exception e)
				{
					// Logs the error and rethrows it, so the caller still gets the original
					// exception.
					Console.WriteLine("Uma exceção ocorreu: " + e.Message);
					throw;
				}

				_SelectedData = data;
			}

			return _SelectedData;
		}

		/// <summary>
		/// Looks up the person in the current context without a reload; _SelectedData becomes null
		/// if no row matches.
		/// </summary>
		public override void SelectData(decimal id)
		{
			_SelectedData = db.TB_PESSOA.Find(id);
		}

		/// <summary>
		/// Id 0 returns a new unsaved entity and leaves _SelectedData as it was. Any other id goes
		/// through SelectData(TB_PESSOA), which replaces the context and sets _SelectedData.
		/// </summary>
		public TB_PESSOA SelectData(int id)
		{
			if (id == 0)
			{
				return db.TB_PESSOA.Create();
			}
			else
			{
				return SelectData(db.TB_PESSOA.Find(id));
			}
		}

		/// <summary>
		/// Does a case-insensitive substring match on name, RG, CPF and company name, stopping at
		/// the first hit. For example, "silva" becomes "SILVA" and matches the name "Ana Silva". A
		/// null person gives false.
		/// </summary>
		public bool SearchText(TB_PESSOA data, string text)
		{
			if (data != null)
			{
				text = text.ToUpper();

				if (data.NO_PESSOA != null && data.NO_PESSOA.ToUpper().Contains(text))
					return true;
				else if (data.NU_RG != null && data.NU_RG.ToUpper().Contains(text))
					return true;
				else if (data.NU_CPF != null && data.NU_CPF.ToUpper().Contains(text))
					return true;
				else if (data.TB_EMPRESA != null && data.TB_EMPRESA.NO_EMPRESA.ToUpper().Contains(text))
					return true;
				else
					return false;
			}
			else
				return false;
		}

		public bool SearchText(string text)
		{
			return SearchText(_SelectedData, text);
		}

		/// <summary>
		/// Maps company name to id; ToDictionary throws if two companies share a name.
		/// </summary>
		public Dictionary<string, decimal> GetCompanysList()
		{
			var co = db.Execute(db.TB_EMPRESA.Select(x => new { CO_SEQ_EMPRESA = x.CO_SEQ_EMPRESA, NO_EMPRESA = x.NO_EMPRESA }));
			return co.ToDictionary(a => a.NO_EMPRESA, a => a.CO_SEQ_EMPRESA);
		}

		/// <summary>
		/// Returns null when no company is given (null or 0), so callers must treat null as "no
		/// departments to list".
		/// </summary>
		public Dictionary<string, decimal> GetDepartmentList(decimal? CO_EMPRESA)
		{
			if (CO_EMPRESA == 0 || CO_EMPRESA == null)
				return null;

			var co = db.Execute(db.TB_DEPARTAMENTO.Where(x => x.CO_EMPRESA == CO_EMPRESA).Select(x => new { CO_SEQ_DEPARTAMENTO = x.CO_SEQ_DEPARTAMENTO, NO_DEPARTAMENTO = x.NO_DEPARTAMENTO }));
			return co.ToDictionary(a => a.NO_DEPARTAMENTO, a => a.CO_SEQ_DEPARTAMENTO);
		}

		public override void RefreshData()
		{
		}

		/// <summary>
		/// Deactivates every permission row of the given person id (not SelectedData) and stamps
		/// each row, all in one save.
		/// </summary>
		public void Clear_TB_PERMISSAO_ACESSO(decimal CO_SEQ_PESSOA)
		{
			var person_acess = db.Execute(db.TB_PERMISSAO_ACESSO.Where(x => x.CO_PESSOA == CO_SEQ_PESSOA));

			foreach (TB_PERMISSAO_ACESSO var in person_acess)
			{
				var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
				var.DT_CADASTRO = DateTime.Now;
				var.ST_ATIVO = "0";
			}

			db.SaveChanges();
		}

		/// <summary>
		/// Creates or updates one permission row per place in updateList, resets its block and
		/// observation fields, restarts validity at now, and sets ST_ATIVO to the given value.
		/// Places missing from updateList keep their rows as they are, so Clear_TB_PERMISSAO_ACESSO
		/// must run first to deactivate them. For example, with rows for places 5 and 7 and
		/// updateList {5:"1", 9:"0"}: 5 is set to "1", 9 is added as "0", and 7 is untouched.
		/// </summary>
		public void Update_TB_PERMISSAO_ACESSO(Dictionary<decimal, string> updateList)
		{
			List<TB_PERMISSAO_ACESSO> dbPermission = db.Execute(db.TB_PERMISSAO_ACESSO.Where(x => x.CO_PESSOA == SelectedData.CO_SEQ_PESSOA)).Distinct().ToList();

			foreach (var placeID in updateList.Keys)
			{
				string permission;
				// The key comes from updateList.Keys, so this lookup finds a value each time.
				updateList.TryGetValue(placeID, out permission);
				bool add = false;

				TB_PERMISSAO_ACESSO modify = dbPermission.Where(x => x.CO_LOCALIDADE == placeID).FirstOrDefault();
				if (modify == null)
				{
					add = true;
					modify = db.TB_PERMISSAO_ACESSO.Create();
				}

				modify.CO_LOCALIDADE = placeID;
				modify.CO_MOTIVO_BLOQUEIO = null;
				modify.CO_PESSOA = SelectedData.CO_SEQ_PESSOA;
				modify.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
				modify.DS_OBSERVACAO = null;
				modify.DT_CADASTRO = DateTime.Now;
				modify.DT_FIM_BLOQUEIO = null;
				modify.DT_INICIO_BLOQUEIO = null;
				modify.DT_INICIO_VIGENCIA = DateTime.Now;
				modify.DT_TERMINO_VIGENCIA = null;
				modify.ST_ATIVO = permission;

				if (add == true)
					db.TB_PERMISSAO_ACESSO.Add(modify);
			}

			db.SaveChanges();
		}

		/// <summary>
		/// Soft-deletes SelectedData. It clears the person as responsible for linked companies,
		/// deactivates operator, profile, permission and identifier rows, then deactivates the
		/// person. All of this goes to the database in one SaveChanges. First throws if no row has
		/// the key.
		/// </summary>
		public override void RemoveSelectedData()
		{
			TB_PESSOA todel = db.Execute(db.TB_PESSOA.Where(x => x.CO_SEQ_PESSOA == SelectedData.CO_SEQ_PESSOA)).First();

			if (todel.TB_EMPRESA1 != null)
				foreach (TB_EMPRESA var in todel.TB_EMPRESA1)
				{
					var.CO_PESSOA_RESPONSAVEL = null;
					var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					var.DT_CADASTRO = DateTime.Now;
				}

			if (todel.TB_OPERADOR != null)
				foreach (TB_OPERADOR var in todel.TB_OPERADOR)
				{
					var.ST_ATIVO = "0";
					var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					var.DT_CADASTRO = DateTime.Now;
				}

			if (todel.TB_PERFIL_ACESSO != null)
				foreach (TB_PERFIL_ACESSO var in todel.TB_PERFIL_ACESSO)
				{
					var.ST_ATIVO = "0";
					var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					var.DT_CADASTRO = DateTime.Now;
				}

			if (todel.TB_PERMISSAO_ACESSO != null)
				foreach (TB_PERMISSAO_ACESSO var in todel.TB_PERMISSAO_ACESSO)
				{
					var.ST_ATIVO = "0";
					var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					var.DT_CADASTRO = DateTime.Now;
				}

			if (todel.TB_PESSOA_IDENTIFICADOR != null)
				foreach (TB_PESSOA_IDENTIFICADOR var in todel.TB_PESSOA_IDENTIFICADOR)
				{
					var.ST_ATIVO = "0";
					var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					var.DT_CADASTRO = DateTime.Now;
				}

			todel.ST_ATIVO = "0";
			todel.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
			todel.DT_CADASTRO = DateTime.Now;

			db.SaveChanges();
		}

		/// <summary>
		/// Brings the person's profile rows in line with IDList. Existing rows whose type is in
		/// IDList become "1", and the rest become "0". Matched ids are removed from the caller's
		/// list, and the ids left over become new active rows. For example, with rows of types 1
		/// and 3 and IDList [3,4]: 1 is set off, 3 on, 4 is added, and the caller's list ends as
		/// [4].
		/// </summary>
		public void Update_TB_PERFIL_ACESSO(List<decimal> IDList)
		{
			var select = db.TB_PERFIL_ACESSO.Where(x => x.CO_PESSOA == SelectedData.CO_SEQ_PESSOA);

			foreach (TB_PERFIL_ACESSO var in select)
			{
				var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
				var.DT_CADASTRO = DateTime.Now;
				if (IDList.Contains((decimal)var.CO_TIPO_PERFIL))
				{
					IDList.Remove((decimal)var.CO_TIPO_PERFIL);
					var.ST_ATIVO = "1";
				}
				else
				{
					var.ST_ATIVO = "0";
				}
			}

			if (IDList.Count > 0)
			{
				foreach (decimal var in IDList)
				{
					var ta = db.TB_PERFIL_ACESSO.Create();
					ta.CO_PESSOA = SelectedData.CO_SEQ_PESSOA;
					ta.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					ta.CO_TIPO_PERFIL = var;
					ta.DT_CADASTRO = DateTime.Now;
					ta.ST_ATIVO = "1";
					db.TB_PERFIL_ACESSO.Add(ta);
				}
			}

			db.SaveChanges();
		}

		/// <summary>
		/// Returns the name of another active person with the same CNH. It returns null when the
		/// value is empty or matches SelectedData's own CNH. If nothing matches, First throws and
		/// the catch returns null, so null means either no duplicate or a failed query.
		/// </summary>
		public string Verify_CNH(string cnh)
		{
			if (!(cnh == "" || cnh == null) && cnh != SelectedData.NU_CNH)
			{
				try
				{
					var o = db.Execute(db.TB_PESSOA.Where(x => x.NU_CNH == cnh && x.CO_SEQ_PESSOA != _SelectedData.CO_SEQ_PESSOA && x.ST_ATIVO == "1").Select(x => x.NO_PESSOA));
					return (o == null) ? null :  o.First();
				}
				catch (Exception e)
				{
					Console.WriteLine("Error e = " + e.Message);
				}
			}
			return null;
		}

		/// <summary>
		/// Like Verify_CNH, but also skips a value equal to CPF_exception, and it shows the owner's
		/// name before returning. When nothing matches, First throws before the MessageBox, so the
		/// warning appears only for a real duplicate.
		/// </summary>
		public string Verify_CPF_On_Database(string cpf, string CPF_exception)
		{
			if (!(cpf == "" || cpf == null || cpf == SelectedData.NU_CPF) && cpf != CPF_exception)
			{
				try
				{
					var o = db.Execute(db.TB_PESSOA.Where(x => x.NU_CPF == cpf && x.CO_SEQ_PESSOA != _SelectedData.CO_SEQ_PESSOA && x.ST_ATIVO == "1").Select(x => x.NO_PESSOA));
					string ret = (o == null) ? null : o.First();
					MessageBox.Show("CPF já registrado para:\n" + ret, "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return ret;
				}
				catch(Exception e)
				{
					Console.WriteLine("Error e = " + e.Message);
				}
			}
			return null;
		}

		/// <summary>
		/// Checks the two CPF check digits. Weights 10..2 over the first nine digits give the first
		/// check digit, and weights 11..2 over the first ten give the second. Each result shows its
		/// own warning on failure.
		/// </summary>
		public bool Validate_CPF(string cpf, string CPF_exception)
		{
			// A value equal to CPF_exception passes at once, skipping the length and digit checks.
			if (cpf == CPF_exception)
				return true;

			// Length counts characters, so a formatted "111.444.777-35" (14 characters) fails;
			// only bare digits pass.
			if (cpf.Length != 11)
			{
				MessageBox.Show("CPF deve possuir 11 algarismos.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			if (cpf == "00000000000")
			{
				MessageBox.Show("CPF não pode ser 000.000.000-00.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			int total = 0;
			int resto;
			bool match1 = false, match2 = false;

			for (int c = 0; c <= 8; c++)
			{
				int num = (int)Char.GetNumericValue(cpf[c]);
				total += num * (10 - c);
			}

			// For example, 11144477735 gives 1·10+1·9+1·8+4·7+4·6+4·5+7·4+7·3+7·2 = 162, and 1620
			// % 11 = 3, which matches the tenth digit 3.
			resto = (total * 10) % 11;
			// A remainder of 10 maps to 0, because a check digit must be a single digit.
			if (resto == 10)
				resto = 0;

			int dig1 = (int)Char.GetNumericValue(cpf[9]);
			if (resto == dig1)
				match1 = true;

			total = 0;

			for (int c = 0; c <= 9; c++)
			{
				int num = (int)Char.GetNumericValue(cpf[c]);
				total += num * (11 - c);
			}

			// For 11144477735 the sum is 204, and 2040 % 11 = 5, which matches the last digit 5,
			// so the CPF is valid.
			resto = (total * 10) % 11;
			if (resto == 10)
				resto = 0;

			int dig2 = (int)Char.GetNumericValue(cpf[10]);
			if (resto == dig2)
				match2 = true;

			bool ret = match1 && match2;

			if (!ret)
				MessageBox.Show("CPF inválido.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);

			return ret;
		}

		/// <summary>
		/// Same duplicate check as Verify_CNH, but for the passport number.
		/// </summary>
		public string Verify_PASSPORT(string passport)
		{
			if (!(passport == "" || passport == null) && passport != SelectedData.NU_PASSAPORTE)
			{
				try
				{
					var o = db.Execute(db.TB_PESSOA.Where(x => x.NU_PASSAPORTE == passport && x.CO_SEQ_PESSOA != _SelectedData.CO_SEQ_PESSOA && x.ST_ATIVO == "1").Select(x => x.NO_PESSOA));
					return (o == null) ? null : o.First();
				}
				catch (Exception e)
				{
					Console.WriteLine("Error e = " + e.Message);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the identifier's model name. With getfulltext it returns the model name, ": "
		/// and the identifier type description. First throws if no identifier has the id.
		/// </summary>
		public string Get_TB_MODELO_IDENTIFICADOR_NO_MODELO(decimal iD, bool getfulltext = true)
		{
			var o = db.Execute(db.TB_IDENTIFICADOR.Where(x => x.CO_SEQ_IDENTIFICADOR == iD));
			TB_IDENTIFICADOR mi = (o == null) ? null : o.First();
			if (!getfulltext)
				return mi.TB_MODELO_IDENTIFICADOR.NO_MODELO;
			else
				return mi.TB_MODELO_IDENTIFICADOR.NO_MODELO + ": " + mi.TB_TIPO_IDENTIFICADOR.DS_TIPO;
		}

		/// <summary>
		/// Same duplicate check as Verify_CNH, but for RG.
		/// </summary>
		public string Verify_RG(string rg)
		{
			if (!(rg == "" || rg == null) && rg != SelectedData.NU_RG)
			{
				try
				{
					var o = db.Execute(db.TB_PESSOA.Where(x => x.NU_RG == rg && x.CO_SEQ_PESSOA != _SelectedData.CO_SEQ_PESSOA && x.ST_ATIVO == "1").Select(x => x.NO_PESSOA));
					return (o == null) ? null : o.First();
				}
				catch (Exception e)
				{
					Console.WriteLine("Error e = " + e.Message);
				}
			}

			return null;
		}

		/// <summary>
		/// Checks in this order: the id is positive, no other person holds it with status "1" or
		/// "2", a person type is given, and the identifier type fits the person type. Each failure
		/// sets its own errormsg, and success returns true with an empty errormsg.
		/// </summary>
		public bool Verify_TB_PESSOA_IDENTIFICADOR(decimal ID, out string errormsg, string tipoPessoa)
		{
			if (ID > 0)
			{
				try
				{
					// Status "2" counts as held, matching Update_TB_PESSOA_IDENTIFICADOR, which
					// writes "2" for linked identifiers that are not active.
					var o = db.Execute(db.TB_PESSOA_IDENTIFICADOR.Where(x => x.CO_IDENTIFICADOR == ID && x.CO_PESSOA != _SelectedData.CO_SEQ_PESSOA && (x.ST_ATIVO == "1" || x.ST_ATIVO == "2")).Select(x => x.TB_PESSOA.NO_PESSOA));
					string retstr = (o == null) ? null : o.FirstOrDefault();
					if (retstr != null)
					{
						errormsg = "Identificador já cadastrado para:\n" + retstr;
						return false;
					}

					if (tipoPessoa == null || tipoPessoa == "")
					{
						errormsg = "Selecione primeiro um tipo de pessoa.";
						return false;
					}

					TB_IDENTIFICADOR select = db.TB_IDENTIFICADOR.Find(ID);
					// A "Visitante" needs identifier type 4, other person types may not use type
					// 4, and a "Funcionário" may not use type 8.
					if (
						((tipoPessoa == "Visitante") && (select.TB_TIPO_IDENTIFICADOR.CO_SEQ_TIPO_IDENTIFICADOR != 4)) ||
						((tipoPessoa != "Visitante") && (select.TB_TIPO_IDENTIFICADOR.CO_SEQ_TIPO_IDENTIFICADOR == 4)) ||
						((tipoPessoa == "Funcionário") && (select.TB_TIPO_IDENTIFICADOR.CO_SEQ_TIPO_IDENTIFICADOR == 8))
						)
					{
						errormsg = "Não se pode associar um identificador do tipo " + select.TB_TIPO_IDENTIFICADOR.DS_TIPO + " à uma pessoa do tipo " + tipoPessoa + ".";
						return false;
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("Error e = " + e.Message);
					errormsg = "Ocorreu um erro realizar operação. Contate suporte.";
					return false;
				}

				errormsg = "";
				return true;
			}
			else
			{
				errormsg = "Cartão inválido.";
				return false;
			}
		}

		/// <summary>
		/// Brings identifier rows in line with IDList. A true value gives "1", false gives "2", and
		/// rows not in IDList get "0". Matched keys are removed from the caller's dictionary, and
		/// the remaining keys become new rows whose validity starts now. For example, with rows 10
		/// and 11 and IDList {11:false, 12:true}: 10 becomes "0", 11 becomes "2", and 12 is added
		/// as "1".
		/// </summary>
		public void Update_TB_PESSOA_IDENTIFICADOR(Dictionary<decimal, bool> IDList)
		{
			var select = db.TB_PESSOA_IDENTIFICADOR.Where(x => x.CO_PESSOA == SelectedData.CO_SEQ_PESSOA); ;

			foreach (TB_PESSOA_IDENTIFICADOR var in select)
			{
				var.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
				var.DT_CADASTRO = DateTime.Now;
				if (IDList.Keys.Contains((decimal)var.CO_IDENTIFICADOR))
				{
					bool active = false;
					IDList.TryGetValue(var.CO_IDENTIFICADOR.Value, out active);
					var.ST_ATIVO = (active) ? "1" : "2";
					IDList.Remove((decimal)var.CO_IDENTIFICADOR);
				}
				else
				{
					var.ST_ATIVO = "0";
				}
			}

			if (IDList.Count > 0)
			{
				// Keys are only removed in the loop above, so the dictionary is not changed while
				// these keys are read.
				foreach (decimal var in IDList.Keys)
				{
					var ta = db.TB_PESSOA_IDENTIFICADOR.Create();
					ta.CO_PESSOA = SelectedData.CO_SEQ_PESSOA;
					ta.CO_IDENTIFICADOR = var;
					ta.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
					ta.DT_CADASTRO = DateTime.Now;
					ta.DT_INICIO_VIGENCIA = DateTime.Now;
					ta.DT_TERMINO_VIGENCIA = null;
					bool active = false;
					IDList.TryGetValue(var, out active);
					ta.ST_ATIVO = (active) ? "1" : "2";
					db.TB_PESSOA_IDENTIFICADOR.Add(ta);
				}
			}

			db.SaveChanges();
		}

		/// <summary>
		/// Only a "Visitante" may have a visited person, and that person must not be an active
		/// visitor. An id with no active row gives null and passes.
		/// </summary>
		public bool Verify_TB_PESSOA_VISITADA(decimal ID, out string errormsg, string tipoPessoa)
		{
			if (ID > 0)
			{
				try
				{
					if (tipoPessoa != "Visitante")
					{
						errormsg = "Só é possível cadastrar Pessoa Visitada para Visitantes.";
						return false;
					}

					var o = db.Execute(db.TB_PESSOA.Where(x => x.CO_SEQ_PESSOA == ID && x.ST_ATIVO == "1").Select(x => x.TB_TIPO_PESSOA.DS_TIPO));
					string retstr = (o == null) ? null : o.FirstOrDefault();
					if (retstr == "Visitante")
					{
						errormsg = "Um visitante não pode receber visitas.";
						return false;
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("Error e = " + e.Message);
					errormsg = "Ocorreu um erro realizar operação. Contate suporte.";
					return false;
				}

				errormsg = "";
				return true;
			}
			else
			{
				errormsg = "Cartão inválido";
				return false;
			}
		}

		/// <summary>
		/// Writes the visited person onto the stored row for SelectedData and stamps it.
		/// </summary>
		public void Update_CO_PESSOA_VISITADA(decimal CO_PESSOA_VISITADA)
		{
			TB_PESSOA update = db.TB_PESSOA.Find(_SelectedData.CO_SEQ_PESSOA);

			update.CO_PESSOA_VISITADA = CO_PESSOA_VISITADA;
			update.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
			update.DT_CADASTRO = DateTime.Now;

			db.SaveChanges();
		}

		/// <summary>
		/// Joins the person's last-access rows for perimeter 37 to their access records and returns
		/// whether the first one has CO_TIPO_ACESSO 1. With no row, FirstOrDefault gives false.
		/// </summary>
		public bool Verify_PersonInside(decimal CO_PESSOA)
		{
			return db.Execute(
					db.TB_ULTIMO_ACESSO.Join
					(
							db.TB_REGISTRO_ACESSO,
							ua => ua.CO_REGISTRO_ACESSO,
							ra => ra.CO_SEQ_REGISTRO_ACESSO,
							(ua, ra) => new
							{
								ua = ua,
								ra = ra
							}
					).Where(
					x => x.ua.CO_PERIMETRO == 37 &&
					x.ua.CO_PESSOA == CO_PESSOA).Select(x => x.ra.CO_TIPO_ACESSO == 1)).FirstOrDefault();
		}

		/// <summary>
		/// Encodes the image as JPEG and then base64, and sends it through webGA.SaveImage. The
		/// name is a yyyyMMddHHmmss timestamp, the person's key and ".jpg". It returns that name on
		/// success and null on failure or error; the name then goes to UpdateImage.
		/// </summary>
		public string SaveImage(Image image)
		{
			try
			{
				String CO_SEQ_IMAGE = DateTime.Now.ToString("yyyyMMddHHmmss") + SelectedData.CO_SEQ_PESSOA.ToString() + ".jpg";

				using (System.IO.MemoryStream m = new System.IO.MemoryStream())
				{
					image.Save(m, System.Drawing.Imaging.ImageFormat.Jpeg);
					String base64String = Convert.ToBase64String(m.ToArray());
					if (webGA.SaveImage(base64String, CO_SEQ_IMAGE))
						return CO_SEQ_IMAGE;
					else
						return null;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return null;
			}
		}

		/// <summary>
		/// Stores the image name in DS_LINK_FOTO of SelectedData's stored row and stamps the
		/// change.
		/// </summary>
		public void UpdateImage(string imageName)
		{
			TB_PESSOA update = db.TB_PESSOA.Find(_SelectedData.CO_SEQ_PESSOA);

			update.DS_LINK_FOTO = imageName;
			update.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
			update.DT_CADASTRO = DateTime.Now;

			db.SaveChanges();
		}
	}
}
