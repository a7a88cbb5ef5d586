using Models;

/// <summary>The test database, with its schema and the reference rows that the tests share.</summary>
public static class Db
{
    static bool ready = new DataBase().Initialize() && Seed();

    static bool Seed()
    {
        Sql(@"INSERT INTO ""TB_TIPO_PESSOA"" VALUES (1, 'Funcionário'), (2, 'Visitante') ON CONFLICT DO NOTHING;
              INSERT INTO ""TB_TIPO_IDENTIFICADOR"" VALUES (1, 'Crachá', '1'), (4, 'Visitante', '1'), (7, 'Provisório', '1'), (8, 'Garagem', '1'), (9, 'Antigo', '0') ON CONFLICT DO NOTHING;
              INSERT INTO ""TB_MODELO_IDENTIFICADOR"" VALUES (1, 'Proximidade'), (2, 'Garagem') ON CONFLICT DO NOTHING;
              INSERT INTO ""TB_MOTIVO_BLOQUEIO"" VALUES (1, 'Perda', '1'), (2, 'Demissão', '0') ON CONFLICT DO NOTHING;");
        return true;
    }

    public static DataBase Open()
    {
        Xunit.Assert.True(ready);
        return new DataBase();
    }

    /// <summary>Runs SQL of the test's own on the test database, as another program would.</summary>
    public static void Sql(string sql, params object[] values)
    {
        using (DataBase db = new DataBase())
            db.Database.ExecuteSqlCommand(sql, values);
    }
}
